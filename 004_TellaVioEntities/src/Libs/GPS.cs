using System;

namespace TellaVio.Entities.Libs
{
    public class ReferencePoint
    {
        public ReferencePoint(double longitude, double latitude, double x_0, double y_0)
        {
            this.Longitude = longitude;
            this.Latitude = latitude;
            this.X_0 = x_0;
            this.Y_0 = y_0;
        }

        //The global geographic location (longitude & latitude) of the point to be assigned to a particular relative or absolute map coordinate
        public double Longitude { get; set; }
        public double Latitude { get; set; }

        //The absolute or relative map coordinates(x0,y0) of the point
        public double X_0 { get; set; }
        public double Y_0 { get; set; }
    }

    public class ScaledReferencePoint
    {
        public ScaledReferencePoint(double scaledLongitude, double scaledLatitude, double x_0, double y_0)
        {
            this.ScaledLongitude = scaledLongitude;
            this.ScaledLatitude = scaledLatitude;
            this.X_0 = x_0;
            this.Y_0 = y_0;
        }

        //The global geographic location (longitude & latitude) of the point to be assigned to a particular relative or absolute map coordinate
        public double ScaledLongitude { get; set; }
        public double ScaledLatitude { get; set; }

        //The absolute or relative map coordinates(x0,y0) of the point
        public double X_0 { get; set; }
        public double Y_0 { get; set; }
    }

    public class Point
    {
        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Maps longitude and latitude onto map coordinates using two reference points and a flat-plane
    /// approximation. The metres-per-degree values are fixed at the latitude of the first point, so
    /// accuracy falls off for points far from that latitude.
    /// </summary>
    public class GpsCoordinateHelper
    {
        //the earth's equatorial radius in meters, used to calculate distance on earth's surface
        public const double RADIUS = 6378137.0;
        //conversion factor for determining distances around earth (remember a great circle is 360 degrees)
        public const double RADIANS_PER_DEGREE = (Math.PI / 180.0);

        //the two reference points required to determine the scaling and rotation required to exactly stretch a map onto earth's surface
        private ScaledReferencePoint sr1;
        private ScaledReferencePoint sr2;

        //meters per degree relative to longitude and latitude
        private double meters_per_degree_X;
        private double meters_per_degree_Y;

        //pixels per meter based on the distance between the original reference points
        private double pixels_per_meter;

        //set of orthonormal basis vectors aligned with the global and map coordinate systems respectively: these vectors
        //correspond to the two input reference points, and are constructed via a relatively imprecise simple method
        //(we will use these to determine the position of arbitrary globe points in map coordinates)
        private UnitVector v_globe;
        private UnitVector v_map;

        //the constructor takes two reference points which should be relatively far apart (from opposite sides/
        //corners of the physical space to be covered): greater distances of uncertainty are allowable but decrease your precision
        public GpsCoordinateHelper(ReferencePoint r1, ReferencePoint r2)
        {
            //circumference of the earth around the equator is roughly 40,000 km, scaled by the cosine of the latitude and divided by 360 degrees around
            meters_per_degree_X = (4.007501668557849e7 * Math.Cos(r1.Latitude * RADIANS_PER_DEGREE)) / 360.0;
            //meters per degree latitude is constant, same as earth's radius times the radians in a degree
            meters_per_degree_Y = RADIUS * RADIANS_PER_DEGREE;

            //create scaled reference points in meters (from degrees latitude and longitude) instead for ease of use
            sr1 = new ScaledReferencePoint(r1.Longitude * meters_per_degree_X, r1.Latitude * meters_per_degree_Y, r1.X_0, r1.Y_0);
            sr2 = new ScaledReferencePoint(r2.Longitude * meters_per_degree_X, r2.Latitude * meters_per_degree_Y, r2.X_0, r2.Y_0);

            //generate the orthonormal basis vectors (in meters) for the two reference points
            v_globe = generate_unit_vector(sr1.ScaledLongitude, sr1.ScaledLatitude, sr2.ScaledLongitude, sr2.ScaledLatitude);
            // If the two reference points share the same map position, or the same longitude and
            // latitude, the magnitude is zero. The division then gives NaN, and getPoint returns
            // NaN coordinates.
            v_map = generate_unit_vector(sr1.X_0, sr1.Y_0, sr2.X_0, sr2.Y_0);

            //the pixels per meter is simply the relationship between the distance between both sets of points
            pixels_per_meter = distance_2D(sr1.X_0, sr1.Y_0, sr2.X_0, sr2.Y_0) / distance_2D(sr1.ScaledLongitude, sr1.ScaledLatitude, sr2.ScaledLongitude, sr2.ScaledLatitude);
        }

        //Algorithm for getting the precise map coordinates relative to the earth's surface of any arbitrary point on earth (given it's latitude and longitude)
        public Point getPoint(double longitude, double latitude)
        {
            //determine the scaled position of the desired longitude/latitude (in meters, relative to the globe basis vector) 
            double dx = (longitude * meters_per_degree_X) - sr1.ScaledLongitude;
            double dy = (latitude * meters_per_degree_Y) - sr1.ScaledLatitude;

            //generate the basis vector dot products
            double d1 = v_globe.X * dx + v_globe.Y * dy;
            // d2 is the component perpendicular to the first-to-second direction, rotated 90
            // degrees clockwise: image rows grow downward while latitude grows northward, so this
            // side is the one the map's counter-clockwise rotation below lands on.
            double d2 = v_globe.Y * dx - v_globe.X * dy;

            //scale the dot products by the pixels per meter
            d1 *= pixels_per_meter;
            d2 *= pixels_per_meter;

            //translate the dot products to the input point position (relative to the map basis vector)
            double x = sr1.X_0 + (d1 * v_map.X) + (d2 * v_map.Y * -1);
            double y = sr1.Y_0 + (d1 * v_map.Y) + (d2 * v_map.X);

            return new Point(x, y);
        }

        //private function to create unit vectors relative to some start and end points
        private UnitVector generate_unit_vector(double x1, double y1, double x2, double y2)
        {
            //magnitude of distance between the two points
            double dx = x2 - x1;
            double dy = y2 - y1;
            double magnitude = Math.Sqrt(dx * dx + dy * dy);

            //scale vector by magnitude to convert to unit vector
            return new UnitVector(dx / magnitude, dy / magnitude);
        }

        //private function to get the magnitude of the distance between two 2D points
        private double distance_2D(double x1, double y1, double x2, double y2)
        {
            //differences in position
            double dx = x2 - x1;
            double dy = y2 - y1;

            //magnitude of distance between the two points
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
