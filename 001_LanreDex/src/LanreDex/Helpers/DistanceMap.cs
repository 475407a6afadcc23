/*
 * Computes the great-circle distance in meters between two coordinates given in degrees, and
 * formats a meter count held in a string with localized unit suffixes.
 */
using System;
using LanreDex.Res;
using Microsoft.AppCenter.Crashes;
namespace LanreDex.Helpers
{
    public class DistanceMap
    {
        public static double GetDistance(double latA, double longA, double latB, double longB)
        {
            // Earth radius in meters, so the returned distance is in meters.
            double rEarth = 6372795.0;

            latA = latA * Math.PI / 180.0;
            latB = latB * Math.PI / 180.0;
            longA = longA * Math.PI / 180.0;
            longB = longB * Math.PI / 180.0;

            double cl1 = Math.Cos(latA);
            double cl2 = Math.Cos(latB);
            double sl1 = Math.Sin(latA);
            double sl2 = Math.Sin(latB);

            double delta = longB - longA;
            double cdelta = Math.Cos(delta);
            double sdelta = Math.Sin(delta);

            // Atan2 of these sine and cosine terms gives the central angle between the points,
            // which stays accurate for very close points and for nearly opposite ones.
            double y = Math.Sqrt(Math.Pow(cl2 * sdelta, 2) + Math.Pow(cl1 * sl2 - sl1 * cl2 * cdelta, 2));
            double x = sl1 * sl2 + cl1 * cl2 * cdelta;

            return Math.Atan2(y, x) * rEarth; 
        }

        public static string GetKilometers(string distance)
        {
            try
            {
                // Parsing uses the current culture's number format.
                var meter = Convert.ToDouble(distance);

                string result = string.Empty;

                // Exactly 1000 stays in meters. Integer division truncates, so "2500" gives "2"
                // with the kilometer suffix and "800" gives "800" with the meter suffix.
                if (meter > 1000)
                {
                    result = (Convert.ToInt32(distance) / 1000).ToString() + " " + MapResource.DistanceKMeter;
                }
                else
                {
                    result = distance.ToString() + " " + MapResource.DistanceMeter;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Input that cannot be parsed is reported to App Center and shown as "--" instead
                // of throwing.
                Crashes.TrackError(ex);
                return "--";
            }
        }

    }

}
