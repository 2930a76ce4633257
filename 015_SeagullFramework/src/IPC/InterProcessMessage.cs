#region

using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Framework.Serialization;

#endregion

namespace Seagull.Framework.IPC
{
    /// <summary>
    /// Encapsulates all logic for communicating between processes on the same machine
    /// </summary>
    public static class InterProcessMessage
    {
        #region Private members
        private const int _defaultBufferSize = 4096;
        #endregion

        #region Server

        /// <summary>
        /// Waits asynchronously until a client connects. Will throw if connection fails
        /// </summary>
        /// <param name="serverPipe">Server endpoint to wait for connection on.</param>
        /// <param name="cancelToken">Will attempt to cancel the wait if triggered.</param>
        public static void AsyncWaitForConnection(this NamedPipeServerStream serverPipe, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue)
            {
                AsyncInvoker(
                    () => serverPipe.BeginWaitForConnection(null, null),
                    a => { serverPipe.EndWaitForConnection(a);
                    return true;},
                    cancelToken.Value);
            }
            else
            {
                serverPipe.WaitForConnection();
            }
        }

        /// <summary>
        /// Reads from the server stream until is is empty and returns the resulting string 
        /// </summary>
        /// <param name="serverPipe">Server endpoint to read from.</param>
        /// <param name="cancelToken">Will attempt to cancel the read if triggered.</param>
        public static string AsyncReadToEnd(this NamedPipeServerStream serverPipe, CancellationToken? cancelToken)
        {
            var buffer = new byte[_defaultBufferSize];
            var bytesReturned = 0;
            using (var received = new MemoryStream())
            {
                do
                {
                    if (cancelToken.HasValue)
                    {
                        bytesReturned = AsyncInvoker(
                            () => serverPipe.BeginRead(buffer, 0, _defaultBufferSize, null, null),
                            a => serverPipe.EndRead(a),
                            cancelToken.Value);
                    }
                    else
                    {
                        bytesReturned = serverPipe.Read(buffer, 0, _defaultBufferSize);
                    }
                    received.Write(buffer, 0, bytesReturned);
                } while (bytesReturned > 0 && !serverPipe.IsMessageComplete);
                return Encoding.UTF8.GetString(received.ToArray());
            }
        }

        /// <summary>
        /// Writes a string to a Stream in a UTF8 byte representation
        /// </summary>
        /// <param name="serverPipe">Server endpoint to write to.</param>
        /// <param name="stringOut">The string to write in the stream.</param>
        /// <param name="cancelToken">Will attempt to cancel the write if triggered.</param>
        public static void AsyncWriteString(this NamedPipeServerStream serverPipe, string stringOut, CancellationToken? cancelToken)
        {
            var buffer = Encoding.UTF8.GetBytes(stringOut);
            if (cancelToken.HasValue)
            {
                AsyncInvoker(
                    () => serverPipe.BeginWrite(buffer, 0, buffer.Length, null, null),
                    a => {serverPipe.EndWrite(a);
                    return 0;},
                    cancelToken.Value);
            }
            else
            {
                serverPipe.Write(buffer, 0, buffer.Length);
            }
        }
        #endregion

        #region Client

        /// <summary>
        /// Attempts to connect to a server named pipe and send the serialized message to the server
        /// </summary>
        /// <typeparam name="T">The type of the message to send</typeparam>
        /// <param name="pipeName">The name of the pipe to send to</param>
        /// <param name="message">The message contents to deliver</param>
        public static bool ClientSend<T>(string pipeName, T message)
        {
            try
            {
                using (var namedPipeClientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None))
                {
                    namedPipeClientStream.Connect(0);//We don't want to wait if the server isn't running
                    var messageBytes = Encoding.UTF8.GetBytes(Serializer.ToString(message));
                    namedPipeClientStream.Write(messageBytes, 0, messageBytes.Length);
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to connect to a server named pipe, sends the serialized message to the server and then returns the deserialized result
        /// </summary>
        /// <typeparam name="T">The type of the message to send</typeparam>
        /// <typeparam name="TResult">The expected type of the result</typeparam>
        /// <param name="pipeName">The name of the pipe to send to</param>
        /// <param name="message">The message contents to deliver</param>
        /// <param name="result">The result sent back from the server, if any.  Otherwise the default(TResult)</param>
        public static bool ClientSend<T, TResult>(string pipeName, T message, out TResult result)
        {
            result = default(TResult);
            try
            {
                using (var namedPipeClientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None))
                {
                    namedPipeClientStream.Connect(0);//We don't want to wait if the server isn't running
                    var messageBytes = Encoding.UTF8.GetBytes(Serializer.ToString(message));
                    namedPipeClientStream.Write(messageBytes, 0, messageBytes.Length);

                    var messageBufferBack = new byte[_defaultBufferSize];
                    namedPipeClientStream.ReadMode = PipeTransmissionMode.Message;
                    using (var messageStreamBack = new MemoryStream())
                    {
                        var bytesRead = 0;
                        do
                        {
                            bytesRead = namedPipeClientStream.Read(messageBufferBack, 0, _defaultBufferSize);
                            messageStreamBack.Write(messageBufferBack, 0, bytesRead);
                        } while (bytesRead > 0 && !namedPipeClientStream.IsMessageComplete);
                        if (messageStreamBack.Length > 0)
                        {
                            var messageStringBack = Encoding.UTF8.GetString(messageStreamBack.ToArray());
                            result = Serializer.FromString<TResult>(messageStringBack);
                        }
                    }
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
        #endregion
        #region Server start

        /// <summary>
        /// Starts up a pipe server and listens for messages and passes them to the message handler.  The server will continue to listen indefinitely.
        /// </summary>
        /// <typeparam name="T">The type of the message expected</typeparam>
        /// <param name="pipeName">The name of the named pipe to create.</param>
        /// <param name="onMessageArrived">Event handler for when a message arrives</param>
        public static Task ServerStart<T>(string pipeName, Action<T> onMessageArrived)
        {
            return ServerStart<T,object>(pipeName, message =>
                                                    {
                                                        onMessageArrived(message);
                                                        return null;
                                                    },null);
        }

        /// <summary>
        /// Starts up a pipe server and listens asynchronously for messages and passes them to the message handler.  The server will contine to listen until the cancelToken is cancelled.
        /// </summary>
        /// <typeparam name="T">The type of the message expected</typeparam>
        /// <typeparam name="TResult">The expected type of the result</typeparam>
        /// <param name="pipeName">The name of the named pipe to create.</param>
        /// <param name="onMessageArrived">Event handler for when a message arrives that returns a single return value</param>
        /// <param name="cancelToken">If requested the wait will be cancelled</param>
        public static Task ServerStart<T, TResult>(string pipeName, Func<T, TResult> onMessageArrived, CancellationToken? cancelToken)
        {
            if (string.IsNullOrEmpty(pipeName) || onMessageArrived == null)
            {
                throw new ArgumentNullException();
            }
            return Task.Factory.StartNew(() =>
                                            {
                                                while (cancelToken == null || !cancelToken.Value.IsCancellationRequested)
                                                {
                                                    try
                                                    {
                                                        var isAsync = cancelToken.HasValue == true;
                                                        using (var namedPipeServerStream = CreateServerPipe(pipeName, isAsync))
                                                        {
                                                            namedPipeServerStream.AsyncWaitForConnection(cancelToken);
                                                            var serverContractString = namedPipeServerStream.AsyncReadToEnd(cancelToken);
                                                            if(!String.IsNullOrEmpty(serverContractString))
                                                            {
                                                                var receivedMessage = Serializer.FromString<T>(serverContractString);
                                                                var result = onMessageArrived(receivedMessage);
                                                                if (result != null)
                                                                {
                                                                    var returnText = Serializer.ToString(result);
                                                                    namedPipeServerStream.AsyncWriteString(returnText, cancelToken);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        //Ignore errors and keep listening for the next message
                                                    }
                                                }
                                            }
                                            );

        }

        #endregion

        #region Utility

        private static NamedPipeServerStream CreateServerPipe(string pipeName, bool isAsync)
        {
            NamedPipeServerStream namedPipeServerStream;
            var pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(
                new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                   PipeAccessRights.ReadWrite, AccessControlType.Allow));
            namedPipeServerStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message,isAsync ? PipeOptions.Asynchronous : PipeOptions.None, _defaultBufferSize, _defaultBufferSize, pipeSecurity);
            return namedPipeServerStream;
        }

        private static TResult AsyncInvoker<TResult>(Func<IAsyncResult> beginFunc, Func<IAsyncResult,TResult> endFunc, CancellationToken cancelToken)
        {
            var async = beginFunc();
            WaitHandle.WaitAny(new[] { async.AsyncWaitHandle, cancelToken.WaitHandle });
            cancelToken.ThrowIfCancellationRequested();
            return endFunc(async);
        }
        #endregion
    }
}
