// Stand-in for the Xamarin.Essentials package (the served one throws NotImplementedInReferenceAssembly here): only the members LanreDex calls; a headless Android phone.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public struct DisplayInfo
    {
        internal DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This is always 1080 by 1920 in this stub, while Xamarin.Essentials reports the real
        /// screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }

    public struct DevicePlatform
    {
        private readonly string name;

        internal DevicePlatform(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class DeviceInfo
    {
        public static string Model => "Headless";

        public static string Name => "LanreDex headless phone";

        public static DevicePlatform Platform => new DevicePlatform("Android");

        public static string VersionString => "11";
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        // Set by the device driver: the phone's network on or off.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// These getters are internal here, while in Xamarin.Essentials the coordinates are public
        /// properties.
        /// </summary>
        internal double Latitude { get; }

        internal double Longitude { get; }

        // Great-circle (haversine) distance on a sphere of the Earth's mean radius.
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double toRadians = Math.PI / 180;
            double dLat = (latitudeEnd - latitudeStart) * toRadians;
            double dLon = (longitudeEnd - longitudeStart) * toRadians;
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(latitudeStart * toRadians) * Math.Cos(latitudeEnd * toRadians) * Math.Pow(Math.Sin(dLon / 2), 2);
            double kilometers = 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers / 1.609344 : kilometers;
        }
    }

    public enum NavigationMode
    {
        Driving
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            // Only prints the coordinates and ignores the options, where Xamarin.Essentials opens
            // the maps app.
            Console.Out.WriteLine("open: " + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("open: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.Out.WriteLine("dial: " + number);
        }
    }

    public static class Permissions
    {
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
