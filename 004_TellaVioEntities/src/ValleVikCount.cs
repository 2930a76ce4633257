namespace TellaVio.Entities
{
    /// <summary>
    /// Number of sensor readings of one V-Tag.
    /// </summary>
    public class ValleVikCount
    {
        public string ValleVikID { get; set; }
        public int Count { get; set; }
    }
}
