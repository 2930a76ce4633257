using TellaVio.Entities.Libs;
using Xunit;

namespace TellaVio.Entities.Tests;

public class GpsCoordinateHelperTests
{
    // At the equator 0.001 degree of longitude and of latitude are both about 111.3 m, so the
    // map below is 100 px for 0.001 degree either way.
    private static readonly GpsCoordinateHelper Helper = new GpsCoordinateHelper(
        new ReferencePoint(0.0, 0.0, 10, 20),
        new ReferencePoint(0.001, 0.0, 110, 20));

    [Theory]
    [InlineData(0.0, 0.0, 10, 20)]        // first reference point
    [InlineData(0.001, 0.0, 110, 20)]     // second reference point
    [InlineData(0.0005, 0.0, 60, 20)]     // half way between them
    [InlineData(0.0, 0.001, 10, -80)]     // north of the first point: up the image, whose y grows downward
    public void GetPointProjectsLongitudeLatitudeOntoTheMap(double lon, double lat, double x, double y)
    {
        var p = Helper.getPoint(lon, lat);

        Assert.Equal(x, p.X, 0.5);
        Assert.Equal(y, p.Y, 0.5);
    }

    [Fact]
    public void GetPointFollowsARotatedMap()
    {
        // The map's x axis points north: east on the globe is down the image (+y).
        var helper = new GpsCoordinateHelper(
            new ReferencePoint(0.0, 0.0, 0, 0),
            new ReferencePoint(0.0, 0.001, 100, 0));

        var p = helper.getPoint(0.001, 0.0);

        Assert.Equal(0, p.X, 0.5);
        Assert.Equal(100, p.Y, 0.5);
    }
}
