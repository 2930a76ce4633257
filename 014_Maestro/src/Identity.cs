namespace Maestro
{
    /// <summary>
    /// The product's names and its network endpoint defaults (Storage and Channel build on them).
    /// </summary>
    public static class Identity
    {
        public static class Product
        {
            public const string Name = "Printer Maestro";
            public const string ShortName = "Maestro";
        }

        public static class Network
        {
            /// <summary>
            /// TCP port of the remoting channel when none is stored in the registry.
            /// </summary>
            public const int DefaultPort = 5160;

            /// <summary>
            /// Name of the local IPC pipe (ipc://&lt;PipeName&gt;/&lt;Channel.Name&gt;).
            /// </summary>
            public const string PipeName = "Maestro";
        }
    }
}
