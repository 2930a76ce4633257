/*
 * Bundles a template, a print job and the field values for one print.
 */
using System.Collections.Generic;

namespace TellaVio.Entities.Libs.Printing
{
    public class PrintJobGroup
    {
        public Template Template { get; set; }
        public PrintJob PrintJob { get; set; }
        /// <summary>
        /// This starts as an empty dictionary, so fields can be added without a null check.
        /// </summary>
        public Dictionary<string, string> PrintFields { get; set; } = new Dictionary<string, string>();
    }
}
