/*
 * Turns a reader record into a concrete IReader by matching its model string and passing the
 * record to that class's constructor. Several model strings map to one class, and an unknown model
 * throws instead of returning null, so callers get either a reader or an exception.
 */
using System;

using TellaVio.Entities;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities.Libs;

namespace TellaVio.Devices.Libs
{
    public class DeviceFactory
    {
        public static IReader CreateReader(Reader reader_record)
        {
            switch(reader_record.ReaderModel)
            {
                // Matching is exact and case-sensitive, so a model string must equal one of these
                // labels character for character; all four Alien labels produce the same class.
                case "Alien 9640":
                case "Alien 9780":
                case "Alien 9650":
                case "Alien":
                    return new Alien(reader_record);

                case "JalreVex VG100-1":
                    return new ValleVikGateway(reader_record);

                case "Simulated JalreVex VG100-1":
                    return new SimulatedValleVikGateway(reader_record);

                case "LLRP":
                    return new LLRP(reader_record);

                case "Impinj Octane":
                    return new Impinj(reader_record);

                case "JalreVex BLE":
                    return new BLE_Gateway(reader_record);


                default:
                    throw new Exception("Reader model " + reader_record.ReaderModel + " not implemented");
            }
        }
    }
}
