/*
 * Orders PrinterInformation objects by PrinterName with CaseInsensitiveComparer, which uses the
 * current culture, so "hp" and "HP" compare equal.
 */
using System.Collections;
using System.Collections.Generic;

namespace Seagull.Framework.Utility
{
    public class PrinterInformationComparer : IComparer<PrinterInformation>
    {
        #region IComparer<PrinterInformation> Members

        int IComparer<PrinterInformation>.Compare(PrinterInformation printer1, PrinterInformation printer2)
        {
            return new CaseInsensitiveComparer().Compare(printer1.PrinterName, printer2.PrinterName);
        }

        #endregion
    }
}
