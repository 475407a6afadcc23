// Stand-in for the Xam.Plugin.Geolocator package (not served by NuGet here): only the members LanreDex calls; the device's position is whatever the headless driver sets.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        // Set by the device driver; null means location is off or no fix can be had.
        public Position CurrentPosition { get; set; }

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsGeolocationEnabled => CurrentPosition != null;

        public Task<Position> GetPositionAsync(TimeSpan? timeout)
        {
            Position position = CurrentPosition;
            if (position == null)
            {
                return Task.FromException<Position>(new TaskCanceledException("A position could not be found before the timeout."));
            }
            return Task.FromResult(position);
        }
    }
}
