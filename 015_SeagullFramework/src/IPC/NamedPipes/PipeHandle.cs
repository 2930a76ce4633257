/*
 * Holds a native pipe handle as a raw IntPtr together with its connection state. Both fields are
 * public and can be changed by any caller.
 */
using System;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// Wrapper around a native handle to a named pipe.
    /// </summary>
    public sealed class PipeHandle
    {
        public IntPtr NativeHandle;
        public InterProcessConnectionState State;
      

        public PipeHandle()
        {
            // The parameterless form starts at -1, the value Win32 uses for an invalid handle,
            // with state NotSet until a real handle is assigned.
            NativeHandle = new IntPtr( -1 );
            State = InterProcessConnectionState.NotSet;
        }

        public PipeHandle( int hnd )
        {
            NativeHandle = new IntPtr( hnd );
            State = InterProcessConnectionState.NotSet;
        }

        public PipeHandle( int hnd, InterProcessConnectionState state )
        {
            NativeHandle = new IntPtr( hnd );
            State = state;
        }
    }
}
