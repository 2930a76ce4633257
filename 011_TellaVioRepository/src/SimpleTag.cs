namespace TellaVio.Repository
{
    /// <summary>
    /// The RFID value that print jobs write to a label: 24 hex digits (96 bits), 8 for the
    /// company and 16 for the serial number. With companyCode the company part is the first four
    /// characters of the company name in ASCII hex, else zeros. The settings keep SerialNumber, so
    /// each generated value is used once; with none kept the first serial is 1.
    /// </summary>
    public class SimpleTag
    {
        private readonly string companyPart;

        public long SerialNumber { get; private set; }

        public SimpleTag(bool companyCode, string company, long? serialNumber)
        {
            string name = (company ?? string.Empty).PadRight(4).Substring(0, 4);
            companyPart = companyCode ? string.Concat(System.Linq.Enumerable.Select(name, c => ((byte)c).ToString("X2"))) : "00000000";
            SerialNumber = serialNumber ?? 1;
        }

        /// <summary>
        /// Moves on to the next serial number.
        /// </summary>
        public void nextTag()
        {
            SerialNumber++;
        }

        public override string ToString()
        {
            return companyPart + SerialNumber.ToString("X16");
        }
    }
}
