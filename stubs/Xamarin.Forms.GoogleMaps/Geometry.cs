// Stand-in for the Xamarin.Forms.GoogleMaps package (not served by NuGet here): only the members LanreDex calls; positions, distances, spans and camera values.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override bool Equals(object obj)
        {
            return obj is Position other && Latitude == other.Latitude && Longitude == other.Longitude;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude);
        }

        public static bool operator ==(Position left, Position right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Position left, Position right)
        {
            return !left.Equals(right);
        }
    }

    public struct Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        internal Position SouthWest { get; }

        internal Position NorthEast { get; }
    }

    public struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public sealed class MapSpan
    {
        internal const double MetersPerDegree = 111320;

        /// <summary>
        /// Internal here, so the app can only build a span through FromCenterAndRadius. The
        /// library's MapSpan has a public constructor and public LatitudeDegrees and
        /// LongitudeDegrees.
        /// </summary>
        internal MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        internal double LatitudeDegrees { get; }

        internal double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                double latMeters = LatitudeDegrees / 2 * MetersPerDegree;
                double lonMeters = LongitudeDegrees / 2 * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromMeters(Math.Min(latMeters, lonMeters));
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Meters / MetersPerDegree;
            double cos = Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latDegrees, latDegrees / cos);
        }
    }

    public sealed class MapRegion
    {
        internal MapRegion(Position nearLeft, Position farRight)
        {
            NearLeft = nearLeft;
            FarRight = farRight;
        }

        public Position NearLeft { get; }

        public Position FarRight { get; }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position, Bounds bounds, int padding)
        {
            Position = position;
            Bounds = bounds;
            Padding = padding;
        }

        internal CameraPosition Position { get; }

        internal Bounds Bounds { get; }

        internal int Padding { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewBounds(Bounds bounds, int padding)
        {
            return new CameraUpdate(null, bounds, padding);
        }

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition, default(Bounds), 0);
        }

        public static CameraUpdate NewPositionZoom(Position position, double zoom)
        {
            return new CameraUpdate(new CameraPosition(position, zoom), default(Bounds), 0);
        }
    }
}
