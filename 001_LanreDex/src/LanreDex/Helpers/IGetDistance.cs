/*
 * Declares a platform service returning the distance between two latitude/longitude points.
 */
namespace LanreDex.Helpers
{
    public interface IGetDistance
    {
        double GetDistanceBetweenCoordinates(double lat, double lon, double lat2, double lon2);
    }
}
