namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// A 2D direction vector, used by GpsCoordinateHelper as a basis vector.
    /// </summary>
    public class UnitVector
    {
        public UnitVector(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
