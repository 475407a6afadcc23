/*
 * Works out the distance in kilometres between two latitude/longitude points using
 * Xamarin.Essentials.
 */
using System;
using LanreDex.Helpers;
using Xamarin.Essentials;

namespace LanreDex.Droid.Helpers
{
    public class GetDistance : IGetDistance
    {
        public double GetDistanceBetweenCoordinates(double lat, double lon, double lat2, double lon2)
        {
            try
            {
                return Location.CalculateDistance(lat, lon, lat2, lon2, DistanceUnits.Kilometers);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                // -1 cannot be a real distance, so callers can use it to tell that the calculation
                // failed.
                return -1;
            }
        }
    }
}
