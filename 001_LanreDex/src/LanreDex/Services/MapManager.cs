/*
 * Renders charging-station and cluster marker images with SkiaSharp, and wraps Google Maps web
 * APIs, an IP country lookup and the device geolocator for distance, search and place lookups. Pin
 * and cluster images each copy a shared base PNG stream under a lock, draw coloured status rings
 * over the copy and re-encode it as PNG. The Places and Distance Matrix requests go through the
 * injected IRestService and pass their responses through GetResponseData, which turns transport
 * failures and non-OK statuses into PlacesException. Clustering feeds stations into
 * GoogleMaps.Clustering as MapPoints whose hidden port lists carry port statuses as ints.
 * GetClusterZoom turns a cluster's spread into a zoom level through the same distance helper used
 * elsewhere.
 */
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using GoogleMaps.Clustering.Data.Params;
using GoogleMaps.Clustering.Data.Geometry;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using SkiaSharp;
using Xamarin.Forms.GoogleMaps;
using GoogleMaps.Clustering.Services;
using GoogleMaps.Clustering.Infrastructure;
using LanreDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using LanreDex.Views;
using System.IO;

namespace LanreDex.Services
{
    /// <summary>
    /// Instance members need the REST service; the image, link and distance helpers are static and
    /// use only the arguments and Station's shared density and streams.
    /// </summary>
    public class MapManager
    {
        /// <summary>
        /// Injected client that the relative Places and Distance Matrix paths below are sent
        /// through; GetGeoCurrency bypasses it with its own client.
        /// </summary>
        private IRestService restService;
        public MapManager(IRestService restService)
        {
            this.restService = restService;
        }

        /// <summary>
        /// Static search radius in metres shared across the app; its default equals the cap
        /// GetOtherStations applies to the radar search radius.
        /// </summary>
        public static double GpsRange { get; set; } = 50000;
        public static bool GpsEnabled { get; set; } = false;

        /// <summary>
        /// Already URL-encoded, with spaces as %20, because it is concatenated straight into the
        /// radar search query.
        /// </summary>
        private const string Keyword = "Electric%20Vehicle%20Charging%20Station";

        /// <summary>
        /// Returns a PNG stream of the base pin with a status ring and one arc per port. Stations
        /// of type Other get the original stream object itself back, not a copy.
        /// </summary>
        public static MemoryStream GetPinImage(Station station, MemoryStream originalStream)
        {
            try
            {
                if (station.StationType == StationType.Other)
                {
                    return originalStream;
                }
                
                var density = Station.Density;
                var clonedStream = new MemoryStream();
                // Locking the shared source stream keeps another caller from moving its Position
                // mid-copy; decoding then works only on the private copy.
                lock (originalStream)
                {
                    originalStream.Position = 0;
                    originalStream.CopyTo(clonedStream);
                }
                clonedStream.Position = 0;
                SKBitmap bitmap = SKBitmap.Decode(clonedStream);
                SKCanvas canvas = new SKCanvas(bitmap);
                SKPaint paint = new SKPaint
                {
                    IsStroke = true,
                    StrokeWidth = 7.5f * density
                };
                SKColor statusColor = SKColor.Parse("838383");
                // The outer ring colour follows the station-level status; any unmatched value
                // falls back to the same colour as Disavailable.
                switch (station.StationStatusView)
                {
                    case StationStatusView.Disavailable:
                        statusColor = SKColor.Parse("838383");
                        break;
                    case StationStatusView.Available:
                        statusColor = SKColor.Parse("378b43");
                        break;
                    case StationStatusView.Occupied:
                        statusColor = SKColor.Parse("186881");
                        break;
                    case StationStatusView.Reserved:
                        statusColor = SKColor.Parse("773f9d");
                        break;
                    case StationStatusView.EmergencyStop:
                        statusColor = SKColor.Parse("973833");
                        break;
                    default:
                        statusColor = SKColor.Parse("838383");
                        break;
                }
                paint.Color = statusColor;
                SKPath path = new SKPath();
                // The rectangle is a square 27 density units wide, so the radius is 13.5·density
                // and the centre sits at (27, 19.85)·density; center and radius are reused later
                // for the divider lines.
                SKRect space = new SKRect(13.5f * density, 6.35f * density, 40.5f * density, 33.35f * density);
                float radius = (space.Right - space.Left) / 2;
                SKPoint center = new SKPoint(space.Left + radius, space.Top + radius);
                path.AddArc(space, 0, 360);
                canvas.DrawPath(path, paint); //Основной контур круга

                // Port arcs are drawn over the outer ring on a slightly smaller rectangle with a
                // thinner stroke, leaving the outer edge of the status ring visible.
                space = new SKRect(14.8f * density, 7.42f * density, 39.2f * density, 32.42f * density);
                paint.StrokeWidth = 6.2f * density;
                // This is the sweep per port. With 3 ports each arc spans 120° and the arcs start
                // at 90, 210 and 330 degrees. Skia measures angles clockwise from the positive x
                // axis, so 90 is the bottom of the circle.
                float currentAngle = (360f / station.Ports.Count);
                float startAngle = 90;
                SKPaint myPaint = new SKPaint
                {
                    Color = statusColor,
                    IsStroke = true,
                    StrokeWidth = 2 * density
                };
                // Sorting by name, in place on the station's own list, keeps each port at a stable
                // position around the ring between redraws.
                station.Ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
                try
                {
                    for (int i = 0; i < station.Ports.Count; i++)
                    {
                        path = new SKPath();
                        // A status string that cannot be parsed falls back to Unknown, which takes
                        // the default colour below.
                        var portStatus = App.ParseEnum<Norrivio.Chargers.BackendCommon.PortStatusEnum>(station.Ports[i].Status, Norrivio.Chargers.BackendCommon.PortStatusEnum.Unknown);
                        if (portStatus != null)
                        {
                            switch (portStatus)
                            {
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.Available:
        paint.Color = SKColor.Parse("28C941");
        break;
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.CablePlugged:
        paint.Color = SKColor.Parse("ffbd2e");
        break;
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.ChargingDone:
        paint.Color = SKColor.Parse("a3a6ab");
        break;
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.Occupied:
        paint.Color = SKColor.Parse("00b0e6");
        break;
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.Reserved:
        paint.Color = SKColor.Parse("ce54ed");
        break;
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.EmergencyStop:
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.Failed:
    case Norrivio.Chargers.BackendCommon.PortStatusEnum.EquipmentFault:
        paint.Color = SKColor.Parse("ce4640");
        break;
    default:
        paint.Color = SKColor.Parse("a3a6ab");
        break;
                            }
                        }
                        else
                        {
                            paint.Color = SKColor.Parse("a3a6ab");
                        }
                        // Each segment is a separate path so that it can take its own colour.
                        path.AddArc(space, startAngle, currentAngle);
                        canvas.DrawPath(path, paint);

                        startAngle += currentAngle;
                    }

                    // With a single port the arc is a full circle, so no dividers are drawn.
                    if (station.Ports.Count > 1)
                    {
                        startAngle = 90;
                        for (var i = 0; i < station.Ports.Count; i++)
                        {
                            // Draws a radial divider at each segment's start angle. It runs from
                            // just inside the arc stroke (radius minus half the stroke minus one
                            // density unit) to the stroke's outer edge, measured from the outer
                            // ring's centre and radius.
                            canvas.DrawLine(
                                center.X + (float) ((radius - paint.StrokeWidth / 2 - density) *
                                                    Math.Cos(startAngle * Math.PI / 180)),
                                center.Y + (float) ((radius - paint.StrokeWidth / 2 - density) *
                                                    Math.Sin(startAngle * Math.PI / 180)),
                                center.X + (float) ((radius + paint.StrokeWidth / 2) *
                                                    Math.Cos(startAngle * Math.PI / 180)),
                                center.Y + (float) ((radius + paint.StrokeWidth / 2) *
                                                    Math.Sin(startAngle * Math.PI / 180)), myPaint);
                            startAngle += currentAngle;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error here is tracked by this handler and then tracked again by the outer
                    // one as it propagates.
                    Crashes.TrackError(ex);
                    throw ex;
                }

                // Re-encodes the decorated bitmap as PNG into a fresh stream that is returned to
                // the caller.
                MemoryStream memStream = new MemoryStream();
                using var wstream = new SKManagedWStream(memStream);
                bitmap.Encode(wstream, SKEncodedImageFormat.Png, 0);
                return memStream;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a cluster marker: the shared cluster image with a port count in the middle and a
        /// ring split by the share of each port status. A non-zero newPortsCount replaces the
        /// cluster's own count in the label.
        /// </summary>
        public static BitmapDescriptor GetClusterBitmapDescriptor(MapCluster mapPoint, int newPortsCount = 0)
        {
            var density = Station.Density;
            string portsCount = string.Empty;
            var clusterStream = new MemoryStream();
            // This uses the same lock-and-copy of a shared source stream as GetPinImage, so
            // concurrent renders never decode a stream another caller is repositioning.
            lock (Station.ClusterStream)
            {
                Station.ClusterStream.Position = 0;
                Station.ClusterStream.CopyTo(clusterStream);
            }
            clusterStream.Position = 0;
            SKBitmap bitmap = SKBitmap.Decode(clusterStream);
            SKCanvas canvas = new SKCanvas(bitmap);
            SKPaint paint = new SKPaint()
            {
                IsStroke = true,
                StrokeWidth = 10 * density
            };
            SKPath path = new SKPath();
            SKRect space = new SKRect(5 * density, 5 * density, 49 * density, 49 * density);
            var percents = mapPoint.GetPortStatusesPercents();
            // A start angle of -90 begins the ring at the top of the circle.
            float startAngle = -90;
            SKPaint paint2 = new SKPaint
            {
                Color = SKColors.Black,
                IsAntialias = true,
                IsStroke = false,
                TextSize = 14 * density,
                FakeBoldText = true,
                TextAlign = SKTextAlign.Center,
                Typeface = SKTypeface.FromFamilyName("Roboto-Regular")
            };
            if (newPortsCount == 0)
            {
                portsCount = mapPoint.PortsCount.ToString();
            }
            else
            {
                portsCount = newPortsCount.ToString();
            }
            // Shifts the centred text left by half a unit per character, so "12" is drawn at x =
            // 26·density, y = 31·density.
            canvas.DrawText(portsCount, new SKPoint((float) (27 - 0.5 * portsCount.Length) * density, 31 * density), paint2);

            // Segments follow the enum values in ascending order, not the size of each share;
            // statuses absent from percents draw nothing and leave no gap.
            foreach (PortStatusEnum status in Enum.GetValues(typeof(PortStatusEnum)))
            {
                if (percents.ContainsKey((int) status))
                {
                    path = new SKPath();
                    switch (status)
                    {
                        // Unlike the pin image, ChargingDone shares the Available colour here.
                        case PortStatusEnum.Available:
                        case PortStatusEnum.ChargingDone:
                            paint.Color = SKColor.Parse("28C941");
                            break;
                        case PortStatusEnum.CablePlugged:
                            paint.Color = SKColor.Parse("ffbd2e");
                            break;
                        case PortStatusEnum.Occupied:
                            paint.Color = SKColor.Parse("00b0e6");
                            break;
                        case PortStatusEnum.Reserved:
                            paint.Color = SKColor.Parse("c73dff");
                            break;
                        case PortStatusEnum.EmergencyStop:
                        case PortStatusEnum.Failed:
                        case PortStatusEnum.EquipmentFault:
                            paint.Color = SKColor.Parse("ce4640");
                            break;
                        default:
                            paint.Color = SKColor.Parse("a3a6ab");
                            break;
                    }

                    // Each share is a fraction of the whole ring, so 0.25 sweeps 90°. Shares of
                    // 0.5, 0.25 and 0.25 fill -90..90, 90..180 and 180..270.
                    float angle = (float) (360 * percents[(int) status]);
                    path.AddArc(space, startAngle, angle);
                    canvas.DrawPath(path, paint);
                    startAngle += angle;
                }
            }

            MemoryStream memStream = new MemoryStream();
            using var wstream = new SKManagedWStream(memStream);
            bitmap.Encode(wstream, SKEncodedImageFormat.Png, 0);
            // The PNG is handed to the map library as a marker icon.
            return BitmapDescriptorFactory.FromStream(memStream);
        }

        /// <summary>
        /// Builds a Google Maps driving-directions link to the position. Invariant culture keeps
        /// the decimal separator a dot in locales that use a comma, which would otherwise split the
        /// coordinate pair.
        /// </summary>
        public static string GetRouteLink(Position destPosition)
        {
            var destination = destPosition.Latitude.ToString(CultureInfo.InvariantCulture) + "," +
                              destPosition.Longitude.ToString(CultureInfo.InvariantCulture);
            return $"http://maps.google.com/maps?daddr={destination}&dirflg=d";
        }

        /// <summary>
        /// Computes the haversine great-circle distance on a sphere of mean Earth radius 6371 km.
        /// For example, one degree of latitude along a meridian gives about 111,195 m.
        /// </summary>
        public static double DistanceInMeters(Position pos1, Position pos2)
        {
            double R = 6371e3; // metres
            double deltaLatitude = DegreesToRadians(pos2.Latitude - pos1.Latitude);
            double deltaLongitude = DegreesToRadians(pos2.Longitude - pos1.Longitude);
            double lat1Rad = DegreesToRadians(pos1.Latitude);
            double lat2Rad = DegreesToRadians(pos2.Latitude);

            var a = Math.Sin(deltaLatitude / 2) * Math.Sin(deltaLatitude / 2) +
                    Math.Sin(deltaLongitude / 2) * Math.Sin(deltaLongitude / 2) * Math.Cos(lat1Rad) * Math.Cos(lat2Rad);
            var c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return R * c;
        }

        /// <summary>
        /// Looks up the device's country from its public IP through a separately created
        /// RestService and maps UA, RU and BY to their currencies. Any other answer gives null, and
        /// so does any failure after the error is tracked.
        /// </summary>
        public async Task<CurrencyEnum?> GetGeoCurrency()
        {
            try
            {
                string countryCode = await (await new RestService("https://ipapi.co")
                    .GetData("/country")).Content.ReadAsStringAsync();
                switch (countryCode)
                {
                    case "UA":
                        return CurrencyEnum.UAH;
                    case "RU":
                        return CurrencyEnum.RUB;
                    case "BY":
                        return CurrencyEnum.BYN;
                }
                return null;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Asks the device geolocator for a fix within 5 seconds at a desired accuracy of 50. A
        /// null fix or any error is tracked and rethrown as a new Exception carrying the original
        /// message.
        /// </summary>
        public async Task<Position> GetCurrentPosition()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                if (position == null)
                {
                    throw new Exception();
                }
                return new Position(position.Latitude, position.Longitude);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw new Exception("Unable to get location, may need to increase timeout: " + ex.Message);
            }
        }

        /// <summary>
        /// Queries the Distance Matrix API for one origin and one destination and reads the first
        /// element of the first row. Any failure, including a null origin, is tracked and yields a
        /// RouteInfo of 0 with placeholder texts instead of an exception.
        /// </summary>
        public async Task<RouteInfo> GetDistance(Position? originPos, Position targetPos)
        {
            try
            {
                if (originPos == null)
                {
                    throw new Exception("GetDistance: No originPos provided");
                }
                var response = await restService.GetData($"//maps.googleapis.com/maps/api/distancematrix/json?origins=" +
                                                   originPos.Value.Latitude.ToString(CultureInfo.InvariantCulture) + "," +
                                                   originPos.Value.Longitude.ToString(CultureInfo.InvariantCulture) + 
                                                   $"&destinations=" + targetPos.Latitude.ToString(CultureInfo.InvariantCulture) +
                                                   "," + targetPos.Longitude.ToString(CultureInfo.InvariantCulture) +
                                                   $"&key=YOUR_GOOGLE_API_KEY");
                var json = await GetResponseData(response);
                
                var rows = json["rows"].ToList()[0]["elements"].ToList();
                var distance = rows[0]["distance"];
                var duration = rows[0]["duration"];
                // Distance takes the API's numeric value, while DistanceStr and Time keep its
                // display texts; the constructor takes the distance text before the time.
                return new RouteInfo(distance["value"].ToObject<double>(),
                    distance["text"].ToObject<string>(), duration["text"].ToObject<string>());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new RouteInfo(0, "Unk m", $"Unk min");
            }
        }

        /// <summary>
        /// Runs a radar search for charging places around a point. Results become bare Other
        /// stations holding only place id and position; fuller details for one place come from
        /// GetOtherStationInfo.
        /// </summary>
        public async Task<List<Station>> GetOtherStations(Position location, double radiusInMeters)
        {
            var latitude = location.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude = location.Longitude.ToString(CultureInfo.InvariantCulture);
            // The radius is capped, so 80000 is sent as "50000" while 1200.5 is sent as "1200.5".
            var radius = (radiusInMeters <= 50000.0) ? radiusInMeters.ToString(CultureInfo.InvariantCulture) : "50000";
            var response = await restService.GetData($"/maps/api/place/radarsearch/json?location=" +
latitude + "," + longitude +
                                       $"&radius=" + radius + 
                                       $"&keyword={Keyword}" +
                                       $"&key=YOUR_GOOGLE_API_KEY");
            // Unlike GetDistance, request and status errors propagate from here as
            // PlacesException.
            var json = await GetResponseData(response);

            List<Station> stations = new List<Station>();
            
            foreach (var place in json["results"].ToList())
            {
                var loc = place["geometry"]["location"];
                stations.Add(new Station
                {
                    StationType = StationType.Other,
                    PlaceId = place["place_id"].ToObject<string>(),
                    Position = new Position(loc["lat"].ToObject<double>(), loc["lng"].ToObject<double>())
                });
            }

            
           
            return stations;
        }
        
        /// <summary>
        /// Fetches place details and maps them onto a station of type Other.
        /// </summary>
        public async Task<Station> GetOtherStationInfo(string placeId)
        {
            var response = await restService.GetData($"/maps/api/place/details/json?placeid=" + placeId +
                                                     $"&key=YOUR_GOOGLE_API_KEY");
            var json = await GetResponseData(response);

            var result = json["result"];
            var loc = result["geometry"]["location"];
            var station = new Station
            {
                StationType = StationType.Other,
                Address = result["formatted_address"]?.ToObject<string>(),
                MapUrl = result["url"]?.ToObject<string>(),
                Name = result["name"]?.ToObject<string>(),
                Phones = result["international_phone_number"]?.ToObject<string>(),
                PlaceId = result["place_id"]?.ToObject<string>(),
                Web = result["website"]?.ToObject<string>(),
                Position = new Position(loc["lat"].ToObject<double>(), loc["lng"].ToObject<double>())
            };

            return station;
        }

        /// <summary>
        /// Returns autocomplete predictions biased to a location and radius. With no location it
        /// returns an empty list without calling the API, and the radius is passed through without
        /// the cap used in GetOtherStations.
        /// </summary>
        public async Task<List<MapSearchHint>> GetAutoCompleteHints(string input, Position? location, double radiusInMeters)
        {
            if (location == null)
            {
                return new List<MapSearchHint>();
            }
            var latitude = location.Value.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude = location.Value.Longitude.ToString(CultureInfo.InvariantCulture);
            var radius = radiusInMeters.ToString(CultureInfo.InvariantCulture);
            var response = await restService.GetData($"/maps/api/place/autocomplete/json?input=" + input + 
                                                     $"&location="+ latitude + "," + longitude +
                                                   $"&radius="+radius +
                                      $"&key=YOUR_GOOGLE_API_KEY");
            var json = await GetResponseData(response);
            List<MapSearchHint> hints = new List<MapSearchHint>();
            foreach (var place in json["predictions"].ToList())
            {
                hints.Add(new MapSearchHint
                   {
                       Value = place["description"].ToObject<string>(),
                       PlaceId = place["place_id"].ToObject<string>()
                   }
                   );
            }
            return hints;
        }
        
        

        /// <summary>
        /// Resolves a place id, such as one taken from a MapSearchHint, to coordinates only.
        /// </summary>
        public async Task<Position> GetMapPlaceLocation(string placeId)
        {
            var response = await restService.GetData($"/maps/api/place/details/json?placeid="+placeId +
                                      $"&key=YOUR_GOOGLE_API_KEY");
            var json = await GetResponseData(response);
            var location = json["result"]["geometry"]["location"];
            return new Position(location["lat"].ToObject<double>(), location["lng"].ToObject<double>());
        }

        /// <summary>
        /// Clusters the stations in the visible region at the rounded zoom; a new ClusterService is
        /// built from the full station list on each call.
        /// </summary>
        public IList<MapPointBase> GetClusters(ICollection<Station> stationList, MapRegion region, double zoom)
        {
            var clusterService = new ClusterService(GetClusterPointCollection(stationList));
            // Padding each edge by 0.01 degrees includes markers just outside the visible area. A
            // zoom of 12.6 is rounded to 13.
            var clusterParams = new GetMarkersParams
            {
                NorthEastLatitude = region.FarRight.Latitude + 0.01,
                NorthEastLongitude = region.FarRight.Longitude + 0.01,
                SouthWestLatitude = region.NearLeft.Latitude - 0.01,
                SouthWestLongitude= region.NearLeft.Longitude - 0.01,
                ZoomLevel = (int)Math.Round(zoom)
            };
            
            return clusterService.GetClusterMarkers(clusterParams).Markers;
        }

        /// <summary>
        /// Converts stations to clustering points; every station needs Latitude and Longitude
        /// values. HiddenPorts carries port statuses as ints, and each Other station counts as one
        /// Reserved port.
        /// </summary>
        public PointCollection GetClusterPointCollection(ICollection<Station> stationList)
        {
            return new PointCollection(stationList.Select(st => (MapPointBase) new MapPoint()
            {
                // A port status that cannot be parsed counts as Unknown.
                Long = st.Longitude.Value,
                Lat = st.Latitude.Value,
                PlaceId = st.PlaceId,
                HiddenPorts = st.StationType == StationType.Other
                    ? new List<int>
                    {
                        (int) PortStatusEnum.Reserved
                    }
                    : new List<int>(st.Ports.Select(port => (int) App.ParseEnum<PortStatusEnum>(port.Status, PortStatusEnum.Unknown).Value))
            }).ToList());
        }
        
        /// <summary>
        /// Estimates a zoom for a cluster from the largest distance between any two of its points,
        /// checked over every pair and scaled by cornerCount.
        /// </summary>
        public double GetClusterZoom(MapCluster cluster)
        {
            var points = cluster.HiddenPoints.Values.ToList();
            var max = Double.MinValue;
            for (var i = 0; i < points.Count - 1; ++i)
            {
                for (var j = i + 1; j < points.Count; ++j)
                {
                    var newLength = DistanceInMeters(new Position(points[i].Lat, points[i].Long), new Position(points[j].Lat, points[j].Long));
                    if (max < newLength)
                    {
                        max = newLength;
                    }
                }
            }

            var cornerCount = 20;
            
            // For example, if the widest pair is 1128.49722 m apart, scaling gives about 22569.9
            // m; log2(20) is about 4.32, so the zoom is about 15.68.
            return GetZoomFromMeters(max*cornerCount);
        }
        
        /// <summary>
        /// Each halving of the span raises the zoom by one, and a span equal to the constant maps
        /// to zoom 20.
        /// </summary>
        private static double GetZoomFromMeters(double meters) => 20 - Math.Log(meters / 1128.49722,2);

        /// <summary>
        /// This is the shared response gate for the Google calls. A null response, a non-success
        /// HTTP code, or any JSON status other than exactly OK, including a missing one, throws
        /// PlacesException. Otherwise the parsed body is returned.
        /// </summary>
        private static async Task<JObject> GetResponseData(HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new PlacesException("Нет соединения");
            }
            if (!response.IsSuccessStatusCode)
            {
                throw new PlacesException("Ошибка запроса: " + response.StatusCode.ToString());
            }

            var data = JObject.Parse(await response.Content.ReadAsStringAsync());
            var status = data["status"]?.ToObject<string>();
            if (status != "OK")
            {
                throw new PlacesException("Ошибка запроса Google API: " + status);
            }

            return data;
        }

        private static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// Holds a route result: Distance is the API's numeric value, and DistanceStr and Time are
        /// its display texts.
        /// </summary>
        public struct RouteInfo
        {
            public double Distance;
            public string Time;
            public string DistanceStr;
            public RouteInfo(double distance, string distanceStr, string time)
            {
                Distance = distance;
                DistanceStr = distanceStr;
                Time = time;
            }
        }
    }
}
