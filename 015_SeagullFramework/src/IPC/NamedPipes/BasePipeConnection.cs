using System;
using System.Text;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// State of a named pipe handle, as NamedPipeWrapper moves it along.
    /// </summary>
    public enum InterProcessConnectionState
    {
        NotSet,
        Error,
        Creating,
        Created,
        WaitingForClient,
        ConnectedToClient,
        Reading,
        ReadData,
        Writing,
        WroteData,
        Flushing,
        FlushedData,
        Disconnecting,
        Disconnected,
        Closing,
        Closed
    }

    /// <summary>
    /// One end of a named pipe: reads and writes length-prefixed messages through NamedPipeWrapper.
    /// </summary>
    public abstract class BasePipeConnection : IDisposable
    {
        protected PipeHandle _handle = new PipeHandle();
        protected string _name;
        protected int _maxReadBytes;
        private bool _disposed;

        public string Name
        {
            get { return _name; }
        }

        public InterProcessConnectionState State
        {
            get { return _handle.State; }
        }

        public abstract void Connect();

        public abstract void Close();

        /// <summary>
        /// Reads one message and returns its bytes.
        /// </summary>
        public byte[] ReadBytes()
        {
            CheckIfDisposed();
            return NamedPipeWrapper.ReadBytes(_handle, _maxReadBytes);
        }

        /// <summary>
        /// Reads one message as UTF-8 text.
        /// </summary>
        public string Read()
        {
            byte[] bytes = ReadBytes();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public void WriteBytes(byte[] bytes)
        {
            CheckIfDisposed();
            NamedPipeWrapper.WriteBytes(_handle, bytes);
        }

        public void Write(string text)
        {
            WriteBytes(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                NamedPipeWrapper.Close(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        protected void CheckIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
