/*
 * Declares the base contract for a connectable device: identity properties, Connect and
 * Disconnect, and callbacks reporting connection success with a reason, disconnection, and
 * discovery by name and IP address.
 */
namespace TellaVio.Devices.Interfaces
{
    public delegate void ConnectedDelegate(IDevice device, bool success, string reason);
    public delegate void DisconnectedDelegate(IDevice device);
    public delegate void DeviceDiscoveredDelegate(string name, string ip_address);
       


    public interface IDevice
    {
        long ID { get; }
        string Name { get; }
        string Description { get; }
        void Connect();
        void Disconnect();

        event DisconnectedDelegate Disconnected;
        event ConnectedDelegate Connected;

      

    }
}
