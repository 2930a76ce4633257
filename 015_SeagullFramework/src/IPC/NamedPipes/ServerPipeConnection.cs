/*
 * Wraps one server-side named pipe: the constructor creates the pipe handle through
 * NamedPipeWrapper, and Connect, Disconnect and Close each check for disposal and then hand that
 * handle back to the wrapper.
 */
namespace Seagull.Framework.IPC.NamedPipes
{
    public sealed class ServerPipeConnection : BasePipeConnection
    {
        /// <summary>
        /// Same as the five-argument constructor with secure fixed to true.
        /// </summary>
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes)
        {
            _name = name;
            _handle = NamedPipeWrapper.Create(name, outBuffer, inBuffer, true);
            _maxReadBytes = maxReadBytes;
        }

        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes, bool secure)
        {
            _name = name;
            _handle = NamedPipeWrapper.Create(name, outBuffer, inBuffer, secure);
            _maxReadBytes = maxReadBytes;
        }

        public override void Connect()
        {
            CheckIfDisposed();
            NamedPipeWrapper.Connect(_handle);
        }
		
        /// <summary>
        /// Unlike Connect and Close, this is not an override of the base class.
        /// </summary>
        public void Disconnect()
        {
            CheckIfDisposed();
            NamedPipeWrapper.Disconnect(_handle);
        }

        public override void Close()
        {
            CheckIfDisposed();
            NamedPipeWrapper.Close(_handle);
        }
    }
}
