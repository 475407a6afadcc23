// Stand-in for the Xamarin.Forms.GoogleMaps package (not served by NuGet here): only the members LanreDex calls; a headless map that holds pins and a camera.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream)
        {
            return new BitmapDescriptor(stream);
        }
    }

    public class Pin : BindableObject
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public int ZIndex { get; set; }

        public bool IsVisible { get; set; } = true;
    }

    public sealed class UiSettings
    {
        public bool ZoomGesturesEnabled { get; set; } = true;

        public bool ZoomControlsEnabled { get; set; } = true;

        public bool ScrollGesturesEnabled { get; set; } = true;

        public bool RotateGesturesEnabled { get; set; } = true;

        public bool TiltGesturesEnabled { get; set; } = true;

        public bool IndoorLevelPickerEnabled { get; set; } = true;

        public bool MyLocationButtonEnabled { get; set; } = true;

        public bool CompassEnabled { get; set; } = true;
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        internal CameraIdledEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        /// <summary>
        /// This stub's MapClickedEventArgs carries no Point. The library's version gives the tapped
        /// position.
        /// </summary>
        internal MapClickedEventArgs()
        {
        }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        internal MapLongClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    public class Map : View
    {
        // The screen in dp when the view has not been laid out: 1080x1920 px at density 2.75.
        private const double DefaultWidth = 392;
        private const double DefaultHeight = 698;
        private const double TileSize = 256;

        private CameraUpdate initialCameraUpdate;
        private bool hasCamera;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(default(Position), 0);

        public MapSpan VisibleRegion
        {
            get
            {
                if (!hasCamera)
                {
                    return null;
                }
                GetCorners(out Position southWest, out Position northEast);
                return new MapSpan(CameraPosition.Target, northEast.Latitude - southWest.Latitude, northEast.Longitude - southWest.Longitude);
            }
        }

        public MapRegion Region
        {
            get
            {
                if (!hasCamera)
                {
                    return null;
                }
                GetCorners(out Position southWest, out Position northEast);
                return new MapRegion(southWest, northEast);
            }
        }

        // The map loads on its initial camera; once the camera has moved the value is kept for the next load only.
        public CameraUpdate InitialCameraUpdate
        {
            get
            {
                return initialCameraUpdate;
            }
            set
            {
                initialCameraUpdate = value;
                if (!hasCamera && value != null)
                {
                    Apply(value);
                }
            }
        }

        public MapType MapType { get; set; }

        public bool MyLocationEnabled { get; set; }

        public bool IsTrafficEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;

        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public Task MoveCamera(CameraUpdate cameraUpdate)
        {
            Apply(cameraUpdate);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The duration is ignored, and the camera jumps at once, with CameraIdled raised before
        /// the returned task completes. The library animates over the given time.
        /// </summary>
        public Task AnimateCamera(CameraUpdate cameraUpdate, TimeSpan duration)
        {
            Apply(cameraUpdate);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The animate argument is ignored, and the camera is set at once, as MoveCamera sets it.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            Position center = mapSpan.Center;
            var southWest = new Position(center.Latitude - mapSpan.LatitudeDegrees / 2, center.Longitude - mapSpan.LongitudeDegrees / 2);
            var northEast = new Position(center.Latitude + mapSpan.LatitudeDegrees / 2, center.Longitude + mapSpan.LongitudeDegrees / 2);
            SetCamera(new CameraPosition(center, FitZoom(southWest, northEast, 0)));
        }

        // Driver entry points: what a finger on the map would do.
        public void SendPinClicked(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
        }

        public void SendMapClicked()
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs());
        }

        public void SendMapLongClicked(Position point)
        {
            MapLongClicked?.Invoke(this, new MapLongClickedEventArgs(point));
        }

        private void Apply(CameraUpdate update)
        {
            if (update.Position != null)
            {
                SetCamera(update.Position);
                return;
            }
            Position southWest = update.Bounds.SouthWest;
            Position northEast = update.Bounds.NorthEast;
            var center = new Position((southWest.Latitude + northEast.Latitude) / 2, (southWest.Longitude + northEast.Longitude) / 2);
            SetCamera(new CameraPosition(center, FitZoom(southWest, northEast, update.Padding)));
        }

        private void SetCamera(CameraPosition position)
        {
            // The zoom is clamped to 2 through 21. CameraIdled is raised synchronously on every
            // camera change, while the library raises it when the map stops moving.
            CameraPosition = new CameraPosition(position.Target, Math.Min(Math.Max(position.Zoom, 2), 21));
            hasCamera = true;
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
        }

        private double ViewWidth => Width > 0 ? Width : DefaultWidth;

        private double ViewHeight => Height > 0 ? Height : DefaultHeight;

        // Web-mercator: x and y in pixels of a world TileSize * 2^zoom wide.
        private static double ToX(double longitude, double world)
        {
            return (longitude + 180) / 360 * world;
        }

        private static double ToY(double latitude, double world)
        {
            double lat = Math.Min(Math.Max(latitude, -85.0511), 85.0511) * Math.PI / 180;
            return (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * world;
        }

        private static double ToLongitude(double x, double world)
        {
            return Math.Min(Math.Max(x / world * 360 - 180, -180), 180);
        }

        private static double ToLatitude(double y, double world)
        {
            y = Math.Min(Math.Max(y, 0), world);
            return Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / world))) * 180 / Math.PI;
        }

        private double FitZoom(Position southWest, Position northEast, int padding)
        {
            double width = Math.Max(ViewWidth - 2 * padding, 1);
            double height = Math.Max(ViewHeight - 2 * padding, 1);
            double dx = Math.Abs(ToX(northEast.Longitude, TileSize) - ToX(southWest.Longitude, TileSize));
            double dy = Math.Abs(ToY(southWest.Latitude, TileSize) - ToY(northEast.Latitude, TileSize));
            double zoomX = dx > 0 ? Math.Log(width / dx, 2) : 21;
            double zoomY = dy > 0 ? Math.Log(height / dy, 2) : 21;
            return Math.Min(zoomX, zoomY);
        }

        private void GetCorners(out Position southWest, out Position northEast)
        {
            double world = TileSize * Math.Pow(2, CameraPosition.Zoom);
            double x = ToX(CameraPosition.Target.Longitude, world);
            double y = ToY(CameraPosition.Target.Latitude, world);
            southWest = new Position(ToLatitude(y + ViewHeight / 2, world), ToLongitude(x - ViewWidth / 2, world));
            northEast = new Position(ToLatitude(y - ViewHeight / 2, world), ToLongitude(x + ViewWidth / 2, world));
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    // Keeps the namespace in the assembly so the app's `using` line compiles.
    internal static class NamespaceMarker
    {
    }
}
