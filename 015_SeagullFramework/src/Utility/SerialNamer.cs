using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// This calls provides a serial number generator that keeps track of the numebers that 
    /// are taken.
    /// </summary>
    public class SerialNamer
    {
        /// <summary>
        /// The key to use when serializing names.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Fromats the string with {0} = prefix and {1} = number .
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// The first value that the serial number should have.
        /// </summary>
        public int StartingNumber { get; set; }

        /// <summary>
        /// Keep a flag set for the serial numbers.
        /// </summary>
        private FlagSet _serialNumbers;

        /// <summary>
        /// Create a new serial namer.
        /// </summary>
        /// <param name="prefix">The prefix for the serial namer.</param>
        /// <param name="format">The format for the names.</param>
        /// <param name="offset">How much to offset the names by.</param>
        /// <param name="maxNames">The maximum number of names.</param>
        public SerialNamer(string prefix, string format = "{0}{1}", int offset = 0, int maxNames = 64)
        {
            // Validate the params.
            if (string.IsNullOrWhiteSpace(prefix)) {
                // On invalid arguments the object is left without a flag set; later calls such as
                // NextName or Reset will fail on the null field.
                return;
            }
            if (string.IsNullOrWhiteSpace(format)) {
                return;
            }
            if (offset < 0 || maxNames < 1) {
                return;
            }
            // The offset must leave at least one free number, e.g. offset 3 and maxNames 4 leave
            // only number 3.
            if (maxNames <= offset) {
                return;
            }

            // Store the params.
            this.Prefix = prefix;
            // Format takes {0} as the prefix and {1} as the number, e.g. "{0}{1}" with "Printer"
            // and 2 gives "Printer2".
            this.Format = format;
            this.StartingNumber = offset;

            // Create the flag set for the serial numbers.
            this._serialNumbers = new FlagSet(maxNames);

            // Set things and go.
            this.Reset();
        }

        /// <summary>
        /// Gets the next name in the sequence.
        /// </summary>
        /// <returns>The next available serialized name.</returns>
        public string NextName()
        {
            // When every number is taken the -1 from NextAvailableSerialNumber is formatted into
            // the name, e.g. "Printer-1".
            return string.Format(this.Format, this.Prefix, this.NextAvailableSerialNumber());
        }

        /// <summary>
        /// Frees a serialized name.
        /// </summary>
        /// <param name="serializedName"></param>
        public void FreeName(string serializedName)
        {
            // Unlike ReserveName, this does not check the prefix, so any string containing digits
            // frees that number.
            int number = this.GetNameNumber(serializedName);

            if (-1 == number)
            {
                return;
            }

            this.FreeSerialNumber(number);
        }

        /// <summary>
        /// Reserves a serial number so that its later not returned from next.
        /// </summary>
        /// <param name="serializedName"></param>
        public void ReserveName(string serializedName)
        {
            // Check the name is okay.
            if (string.IsNullOrWhiteSpace(serializedName) || !serializedName.StartsWith(this.Prefix))
            {
                return;
            }

            // Get the number and reserve it.
            int number = this.GetNameNumber(serializedName);

            if (-1 == number)
            {
                return;
            }

            // A number outside the range of the flag set is passed straight to SetFlag; what
            // happens then depends on FlagSet.
            this._serialNumbers.SetFlag(number);
        }

        /// <summary>
        /// Gets the number component of a serialized name.
        /// </summary>
        /// <param name="serializedName"></param>
        /// <returns></returns>
        public int GetNameNumber(string serializedName)
        {
            // Make sure its valid.
            if (string.IsNullOrWhiteSpace(serializedName))
            {
                // -1 is the sentinel for "no number"; valid numbers are never negative since the
                // pattern has no minus sign.
                return -1;
            }

            // This regular experssion gets the first numbter out of the string.
            string numberString = Regex.Match(serializedName, @"\d+").Value;

            // Extract out the number.
            if (string.IsNullOrWhiteSpace(numberString))
            {
                return -1;
            }

            int number = 0;

            // Only the first run of digits counts, so a prefix that itself contains digits, e.g.
            // "Tab2", makes every name parse as 2. Digit runs too large for int give -1.
            return int.TryParse(numberString, out number) ? number : -1;
        }

        /// <summary>
        /// Resets the  names.
        /// </summary>
        public void Reset()
        {
            // Clear the flags.
            this._serialNumbers.Clear();

            // Remove the starting numbers.
            for (int i = 0; i < this.StartingNumber; ++i)
            {
                // Numbers below the starting offset are marked taken so NextName never returns
                // them; Reset also drops every reserved name.
                this._serialNumbers.SetFlag(i);
            }
        }

        /// <summary>
        /// Get the next serial number.
        /// </summary>
        /// <returns></returns>
        private int NextAvailableSerialNumber()
        {
            // Lowest free number first, so freed numbers are reused before higher ones.
            for (int i = 0; i < this._serialNumbers.CountOfFlags; ++i)
            {
                if (!this._serialNumbers.TestFlag(i))
                {
                    this._serialNumbers.SetFlag(i);
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Frees a serial number
        /// </summary>
        /// <param name="number"></param>
        private void FreeSerialNumber(int number)
        {
            this._serialNumbers.ClearFlag(number);
        }
    }
}
