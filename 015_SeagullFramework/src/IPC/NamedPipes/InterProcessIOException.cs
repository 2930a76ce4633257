/*
 * Signals a named-pipe interprocess I/O failure, carrying a numeric ErrorCode and an
 * IsServerAvailable flag that starts as true.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Framework.IPC.NamedPipes
{
    public class InterProcessIOException : Exception
    {
        public uint ErrorCode;
        public bool IsServerAvailable = true;

        public InterProcessIOException(string text)
            :base(text)
        {
        }

        protected InterProcessIOException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
