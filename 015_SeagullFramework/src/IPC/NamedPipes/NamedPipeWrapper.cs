/*
 * Wraps the Win32 named pipe calls on a PipeHandle. Create builds the server end, Connect blocks
 * until a client attaches, ReadBytes and WriteBytes exchange length-prefixed messages, and
 * Disconnect and Close end the session. Each call sets handle.State before and after the native
 * call, so after an exception the state shows where it stopped. Fail sets the Error state and
 * throws with the last Win32 error. Close sets the native handle to -1, and a handle at -1 or in
 * the Closed state is skipped by a later Close.
 */
using System;
using System.Runtime.InteropServices;
using Seagull.Framework.Win32;

namespace Seagull.Framework.IPC.NamedPipes
{
    /// <summary>
    /// Win32 named pipe calls on a PipeHandle (\\.\pipe\&lt;name&gt;, message mode). Messages are a
    /// 4-byte length followed by the data. Failures throw InterProcessIOException with the Win32
    /// error code. Windows only.
    /// </summary>
    public static class NamedPipeWrapper
    {
        private const uint PIPE_ACCESS_DUPLEX = 0x00000003;
        private const uint PIPE_TYPE_MESSAGE = 0x00000004;
        private const uint PIPE_READMODE_MESSAGE = 0x00000002;
        private const uint PIPE_WAIT = 0x00000000;
        private const uint PIPE_UNLIMITED_INSTANCES = 255;
        private const uint NMPWAIT_WAIT_FOREVER = 0xffffffff;
        private const int ERROR_PIPE_CONNECTED = 535;

        /// <summary>
        /// Creates the server end. secure false lets every user connect (null DACL); true keeps the
        /// default security of the creating account.
        /// </summary>
        public static PipeHandle Create(string name, uint outBuffer, uint inBuffer, bool secure)
        {
            var handle = new PipeHandle();
            handle.State = InterProcessConnectionState.Creating;

            IntPtr pSecurity = IntPtr.Zero;
            IntPtr pDescriptor = IntPtr.Zero;
            try
            {
                // If either security call fails, pSecurity stays zero and the pipe gets default
                // security.
                if (!secure)
                {
                    SECURITY_DESCRIPTOR sd;
                    if (Advapi32.InitializeSecurityDescriptor(out sd, 1) && Advapi32.SetSecurityDescriptorDacl(ref sd, true, IntPtr.Zero, false))
                    {
                        // CreateNamedPipe takes pointers, so the descriptor and the attributes
                        // that point at it are copied to unmanaged memory. Both must live until
                        // the call returns, and the finally frees them.
                        pDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)));
                        Marshal.StructureToPtr(sd, pDescriptor, false);
                        var sa = new SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)), lpSecurityDescriptor = pDescriptor };
                        pSecurity = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)));
                        Marshal.StructureToPtr(sa, pSecurity, false);
                    }
                }

                handle.NativeHandle = Kernel32.CreateNamedPipe(@"\\.\pipe\" + name, PIPE_ACCESS_DUPLEX,
                    PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE | PIPE_WAIT, PIPE_UNLIMITED_INSTANCES,
                    outBuffer, inBuffer, NMPWAIT_WAIT_FOREVER, pSecurity);
            }
            finally
            {
                if (pSecurity != IntPtr.Zero) Marshal.FreeHGlobal(pSecurity);
                if (pDescriptor != IntPtr.Zero) Marshal.FreeHGlobal(pDescriptor);
            }

            // Both zero and -1 (INVALID_HANDLE_VALUE) count as failure.
            if (handle.NativeHandle == IntPtr.Zero || handle.NativeHandle == new IntPtr(-1))
                Fail(handle, "Error creating named pipe " + name);

            handle.State = InterProcessConnectionState.Created;
            return handle;
        }

        /// <summary>
        /// Waits for a client to connect to the server end.
        /// </summary>
        public static void Connect(PipeHandle handle)
        {
            handle.State = InterProcessConnectionState.WaitingForClient;
            // When a client connected between Create and Connect, ConnectNamedPipe returns false
            // with ERROR_PIPE_CONNECTED, which counts as success here.
            if (!Kernel32.ConnectNamedPipe(handle.NativeHandle, IntPtr.Zero) && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
                Fail(handle, "Error connecting named pipe");
            handle.State = InterProcessConnectionState.ConnectedToClient;
        }

        public static void Disconnect(PipeHandle handle)
        {
            handle.State = InterProcessConnectionState.Disconnecting;
            // The result is not checked, so the state becomes Disconnected either way.
            Kernel32.DisconnectNamedPipe(handle.NativeHandle);
            handle.State = InterProcessConnectionState.Disconnected;
        }

        public static void Close(PipeHandle handle)
        {
            if (handle.State == InterProcessConnectionState.Closed || handle.NativeHandle == new IntPtr(-1))
                return;
            handle.State = InterProcessConnectionState.Closing;
            Kernel32.CloseHandle(handle.NativeHandle);
            // -1 marks the handle as closed, so a later Close or Dispose returns early.
            handle.NativeHandle = new IntPtr(-1);
            handle.State = InterProcessConnectionState.Closed;
        }

        public static byte[] ReadBytes(PipeHandle handle, int maxBytes)
        {
            handle.State = InterProcessConnectionState.Reading;
            byte[] lengthBytes = ReadExactly(handle, 4);
            // The prefix uses BitConverter's machine byte order, the same one WriteBytes uses. For
            // example, a 300-byte message travels as 304 bytes.
            int length = BitConverter.ToInt32(lengthBytes, 0);
            // The length is checked before any allocation. A length of 0 passes, and ReadExactly
            // then returns an empty array without reading.
            if (length < 0 || length > maxBytes)
                Fail(handle, string.Format("Message of {0} bytes exceeds the {1}-byte limit", length, maxBytes));
            byte[] data = ReadExactly(handle, length);
            handle.State = InterProcessConnectionState.ReadData;
            return data;
        }

        public static void WriteBytes(PipeHandle handle, byte[] bytes)
        {
            handle.State = InterProcessConnectionState.Writing;
            byte[] message = new byte[4 + bytes.Length];
            // For bytes of length 5, the message is 9 bytes: the 4-byte length followed by the 5
            // data bytes.
            BitConverter.GetBytes(bytes.Length).CopyTo(message, 0);
            bytes.CopyTo(message, 4);
            uint written;
            // A short write counts as failure, just like a false return.
            if (!Kernel32.WriteFile(handle.NativeHandle, message, (uint)message.Length, out written, IntPtr.Zero) || written != message.Length)
                Fail(handle, "Error writing to named pipe");
            handle.State = InterProcessConnectionState.Flushing;
            // On a pipe, FlushFileBuffers waits until the other end has read the data. Its result
            // is not checked.
            Kernel32.FlushFileBuffers(handle.NativeHandle);
            handle.State = InterProcessConnectionState.WroteData;
        }

        private static byte[] ReadExactly(PipeHandle handle, int count)
        {
            byte[] result = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                // Each pass asks only for the bytes still missing and copies them in at offset.
                byte[] buffer = new byte[count - offset];
                uint read;
                // A read of 0 bytes counts as failure, so the loop cannot spin without progress.
                if (!Kernel32.ReadFile(handle.NativeHandle, buffer, (uint)buffer.Length, out read, IntPtr.Zero) || read == 0)
                    Fail(handle, "Error reading from named pipe");
                Buffer.BlockCopy(buffer, 0, result, offset, (int)read);
                offset += (int)read;
            }
            return result;
        }

        /// <summary>
        /// Fail always throws, so the caller's lines after it run only on success.
        /// </summary>
        private static void Fail(PipeHandle handle, string text)
        {
            handle.State = InterProcessConnectionState.Error;
            throw new InterProcessIOException(text) { ErrorCode = (uint)Marshal.GetLastWin32Error() };
        }
    }
}
