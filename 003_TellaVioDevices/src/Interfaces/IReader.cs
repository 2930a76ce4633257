using System.Linq;

using TellaVio.Entities.Libs;

namespace TellaVio.Devices.Interfaces
{
    /* Each of the vendor interfaces will have a collection of these.
     * They get instantiated with the resepctive libraries which actually interface with the 
     * respective hardware */
    
    public delegate void NewTagsDelegate(IReader reader, TagObservation[] readTag);

  

    /// <summary>
    /// This represents the common minimum requirements to  high end RFID reader.
    /// It includes the ability to set and read the output pins and to run
    /// in timed auto modes, reporting the new tag events as they occur.
    /// − Common Functions of All Readers:
    ///    Set up and report on predefined behaviors for timing, reporting, output events
    ///    from IO port events: Auto Mode (timed read or read until dwell, reporting mode,
    ///    measurements)
    /// 
    /// </summary>
    public interface IReader : IDevice
    {
        void StartAutoMode();
        void StopAutoMode();

        /// <summary>
        /// seconds sets how long the output stays at the requested level.
        /// </summary>
        void SetGPO1(bool high, int seconds);
        void SetGPO2(bool high, int seconds);

        /// <summary>
        /// When true, sightings are expected to be handled as whole batches.
        /// </summary>
        bool ProcessBatchMode { get;  }

        event NewTagsDelegate NewTags;
    }
}
