// Stand-in for the GoogleMaps.Clustering library the app was built with (not served by NuGet here): only the members LanreDex calls; grid clustering of points in the visible bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMaps.Clustering.Data.Geometry;
using GoogleMaps.Clustering.Data.Params;
using GoogleMaps.Clustering.Infrastructure;

namespace GoogleMaps.Clustering.Data.Params
{
    public class GetMarkersParams
    {
        public double NorthEastLatitude { get; set; }

        public double NorthEastLongitude { get; set; }

        public double SouthWestLatitude { get; set; }

        public double SouthWestLongitude { get; set; }

        public int ZoomLevel { get; set; }
    }

    public class GetMarkersResult
    {
        internal GetMarkersResult(IList<MapPointBase> markers)
        {
            Markers = markers;
        }

        public IList<MapPointBase> Markers { get; }
    }
}

namespace GoogleMaps.Clustering.Infrastructure
{
    public class PointCollection
    {
        public PointCollection(List<MapPointBase> points)
        {
            Points = points ?? new List<MapPointBase>();
        }

        internal List<MapPointBase> Points { get; }
    }
}

namespace GoogleMaps.Clustering.Services
{
    public class ClusterService
    {
        // Grid cell edge in screen pixels (256-pixel web-mercator tiles).
        private const double CellPixels = 64;

        private readonly PointCollection points;

        public ClusterService(PointCollection points)
        {
            this.points = points;
        }

        // Points inside the bounds are bucketed into square cells whose size halves with each zoom level:
        // a lone point stays itself, two or more become a cluster at their centroid.
        public GetMarkersResult GetClusterMarkers(GetMarkersParams parameters)
        {
            double world = 256 * Math.Pow(2, Math.Min(Math.Max(parameters.ZoomLevel, 0), 21));
            var cells = new Dictionary<(long, long), List<MapPointBase>>();
            foreach (MapPointBase point in points.Points.Where(p => IsInside(p, parameters)))
            {
                double lat = Math.Min(Math.Max(point.Lat, -85.0511), 85.0511) * Math.PI / 180;
                double x = (point.Long + 180) / 360 * world;
                double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * world;
                var key = ((long)Math.Floor(x / CellPixels), (long)Math.Floor(y / CellPixels));
                if (!cells.TryGetValue(key, out List<MapPointBase> cell))
                {
                    cells[key] = cell = new List<MapPointBase>();
                }
                cell.Add(point);
            }
            var markers = new List<MapPointBase>();
            foreach (List<MapPointBase> cell in cells.Values)
            {
                markers.Add(cell.Count == 1 ? cell[0] : new MapCluster(cell));
            }
            return new GetMarkersResult(markers);
        }

        private static bool IsInside(MapPointBase point, GetMarkersParams bounds)
        {
            if (point.Lat < bounds.SouthWestLatitude || point.Lat > bounds.NorthEastLatitude)
            {
                return false;
            }
            if (bounds.SouthWestLongitude <= bounds.NorthEastLongitude)
            {
                return point.Long >= bounds.SouthWestLongitude && point.Long <= bounds.NorthEastLongitude;
            }
            return point.Long >= bounds.SouthWestLongitude || point.Long <= bounds.NorthEastLongitude;
        }
    }
}
