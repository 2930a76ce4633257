/*
 * Holds one tag reading by a reader antenna and converts it to and from colon-separated text of
 * timestamp ticks, reader id, antenna, RSSI and nearest fixed point.
 */
namespace TellaVio.Web.Libs;

using TellaVio.Entities;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using System.Timers;

public class BatchObservation
{
    public string TagID { get; set; }
    public string NearestFixed { get; set; }
    public string ReaderID { get; set; }
    public string ReaderAntenna => this.ReaderID + ":" + this.Antenna.ToString();
    public DateTimeOffset Timestamp { get; set; }
    public long CompanyID { get; set; }
    public int Antenna { get; set; }
    public int RSSI { get; set; } = 1;

    /// <summary>
    /// Needs exactly five colon-separated parts, so a reader id containing a colon makes it throw,
    /// and so do non-numeric ticks, antenna or RSSI. For example "638000000000000000:R7:2:45:F1"
    /// gives reader R7, antenna 2, RSSI 45 and ReaderAntenna "R7:2".
    /// </summary>
    public static BatchObservation Parse(string tagId, long companyId, string fromStr)
    {
        var arr = fromStr.Split(":");
        if (arr.Length != 5)
        {
            throw new Exception("BatchObservation.Parse: Could not parse string " + fromStr);
        }

        var ts = Convert.ToInt64(arr[0]);
        string readerId = arr[1];
        string ant = arr[2];
        var antenna = Convert.ToInt32(ant);
        var rssi = Convert.ToInt32(arr[3]);
        string nearestFixed = arr[4];

        // The unspecified-kind DateTime is taken at the local offset, so Timestamp.Ticks returns
        // the same ticks in ToString.
        var dt = new DateTime(ts);

        var bo = new BatchObservation()
            { TagID = tagId, Timestamp = dt, RSSI = rssi, ReaderID = readerId, Antenna = antenna, CompanyID = companyId, NearestFixed = nearestFixed};

        return bo;
    }

    public override string ToString()
    {
        return $"{this.Timestamp.Ticks}:{this.ReaderID}:{this.Antenna}:{this.RSSI}:{this.NearestFixed}";
    }
}
