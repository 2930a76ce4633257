/*
 * Describes one floor map image: its size, scale, floor level, site and file key, plus two
 * reference points.
 */
namespace TellaVio.Entities
{
    /// <summary>
    /// A floor map; the two Geo points tie image pixels to latitude/longitude (see GpsCoordinateHelper).
    /// </summary>
    public class MapArea : TenantBusEntity
    {
        public int? FloorLevel { get; set; }
        public string Name { get; set; }
        public double? PixelsPerMeter { get; set; }
        public long? MapSiteID { get; set; }
        public long? FileDataID { get; set; }
        public int? ImageWidth { get; set; }
        public int? ImageHeight { get; set; }
        /// <summary>
        /// Each reference point takes four fields: pixel X and Y, then latitude and longitude. All
        /// eight are nullable, so both points must be checked for null before any conversion.
        /// </summary>
        public double? Geo1PixelsX { get; set; }
        public double? Geo1PixelsY { get; set; }
        public double? Geo1Latitude { get; set; }
        public double? Geo1Longitude { get; set; }
        public double? Geo2PixelsX { get; set; }
        public double? Geo2PixelsY { get; set; }
        public double? Geo2Latitude { get; set; }
        public double? Geo2Longitude { get; set; }
    }
}
