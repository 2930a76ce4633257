namespace Seagull.Framework.Utility
{
    /// <summary>Holds information about a specific type of data provider.</summary>
    public class DataProviderTypeInfo
    {
        /// <summary>Type of data provider.</summary>
        /// <remarks>Note that this enumeration matches the one in ADO.Net.</remarks>
        public enum DataProviderType
        {
            /// <summary>ADO</summary>
            Ado,
            /// <summary>OleDb</summary>
            OleDb,
            /// <summary>Odbc</summary>
            Odbc,
        }

        /// <summary>Type of provider.</summary>
        public DataProviderType ProviderType { get; set; }

        /// <summary>Name of provider.</summary>
        public string Name { get; set; }
    }
}
