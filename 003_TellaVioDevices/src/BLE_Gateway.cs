/*
 * Satisfies IReader without talking to any device: Connect and Disconnect raise their events at
 * once on the caller's thread, and connect reports success with an empty reason. Auto mode,
 * discovery and attenuation setting do nothing, and the queries return fixed values.
 */
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;

namespace TellaVio.Devices
{
    public class BLE_Gateway : IReader
    {
        Reader _reader_record;

        public BLE_Gateway(Reader reader_record)
        {
            _reader_record = reader_record;
        }

        public event Interfaces.ConnectedDelegate Connected;
        public event Interfaces.DisconnectedDelegate Disconnected;

        public string Name
        {
            get { return _reader_record.Name; }
        }
        public long ID
        {
            get { return _reader_record.ID.Value; }
        }
        public string Description
        {
            get { return _reader_record.ReaderModel; }
        }
        public bool ProcessBatchMode
        {
            get { return true; }
        }

        /// <summary>
        /// Raised synchronously, so handlers run before Connect returns.
        /// </summary>
        public void Connect()
        {
            Connected?.Invoke(this, true, "");
        }
        public void Disconnect()
        {
            Disconnected?.Invoke(this);
        }

        public void StartDeviceDiscovery()
        { 
        }
        public void StopDeviceDiscovery()
        {
        }

        public event NewTagsDelegate NewTags;
        public void StartAutoMode()
        {
        }
        public void StopAutoMode()
        {
        }

        public string[] GetTagList(int iAntenna)
        {
            return new string[0];
        }
        public int GetAttenuationPercent(int iAntenna)
        {
            return 0;
        }
        public void SetAttenuationPercent(int iAntenna, int iPercent)
        {
        }
        /// <summary>
        /// Reports a single antenna; GetTagList returns an empty array and GetAttenuationPercent
        /// returns 0 for any antenna.
        /// </summary>
        public int GetNumAntennas()
        {
            return 1;
        }

        public void SetGPO1(bool high, int seconds)
        {
            //not applicable
        }
        public void SetGPO2(bool high, int seconds)
        {
            //not applicable
        }
    }
}
