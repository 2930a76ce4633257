/*
 * Converts a CSL reader's tag report into tag observations for a given reader and company id.
 */
using System.Collections.Generic;
using System.Linq;
using TellaVio.Entities.Libs;

namespace TellaVio.Web.Libs.Models.CSL;

public class CslTagObservation
{
    public string RfidReaderSerialNumber { get; set; }

    public TagDataTagsMessage[] Tags { get; set; }

    public List<TagObservation> ToTagObservations(long readerId, long companyId)
    {
        // A missing tag list gives an empty list, never null.
        if (Tags == null)
        {
            return new List<TagObservation>();
        }

        var list = Tags.Select(p =>
        {
            // Antenna text that is not an integer becomes antenna 1, and unparsable RSSI becomes
            // -50. For example, AntennaPort "x" with Rssi "-61" gives antenna 1 and RSSI -61.
            // Received is left unset here.
            var success = int.TryParse(p.AntennaPort, out var val);
            if (!success) val = 1;

            success = int.TryParse(p.Rssi, out var rssi);
            if (!success) rssi = -50;

            return new TagObservation
            {
                TagID = p.Epc, AntennaID = val, RSSI = rssi, ReaderID = readerId,
                CompanyID = companyId
            };
        }).ToList();

        return list;
    }

    public class TagDataTagsMessage
    {
        public string Epc { get; set; }

        public string AntennaPort { get; set; }

        public string Rssi { get; set; }
    }
}
