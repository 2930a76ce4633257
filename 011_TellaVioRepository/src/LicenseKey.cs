/*
 * Parses a licence text once, in the constructor, into seat, reader and tenant counts. Summary
 * then formats each count, writing -1 as Unlimited.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaVio.Repository
{
    /// <summary>
    /// The terms of a verified licence text, "Name=Value" pairs separated by ';'. A missing count
    /// is 0; -1 means unlimited.
    /// </summary>
    public class LicenseKey
    {
        public int Seats { get; }
        public int Readers { get; }
        public int Tenants { get; }

        public string Summary => $"{Count(Seats)} seats, {Count(Readers)} readers, {Count(Tenants)} tenants.";

        public LicenseKey(string licenseText)
        {
            // Splits each pair at its first '=' only, drops pieces with no '=', and matches names
            // in any case. For example, "seats=10;x;READERS=-1" gives Seats 10, Readers -1 and
            // Tenants 0. A name given twice, in any case, makes ToDictionary throw.
            Dictionary<string, string> terms = licenseText.Split(';')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            Seats = Number(terms, "Seats");
            Readers = Number(terms, "Readers");
            Tenants = Number(terms, "Tenants");
        }

        private static int Number(Dictionary<string, string> terms, string name)
        {
            // A present but non-numeric value makes int.Parse throw a FormatException rather than
            // fall back to 0.
            return terms.TryGetValue(name, out string value) ? int.Parse(value) : 0;
        }

        private static string Count(int value)
        {
            return value == -1 ? "Unlimited" : value.ToString();
        }
    }
}
