// Stand-in for the GoogleMaps.Clustering library the app was built with (not served by NuGet here): only the members LanreDex calls; map points that carry charging-port statuses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoogleMaps.Clustering
{
    // Keeps the namespace in the assembly so the app's `using` line compiles.
    internal static class NamespaceMarker
    {
    }
}

namespace GoogleMaps.Clustering.Data.Geometry
{
    public abstract class MapPointBase
    {
        public double Lat { get; set; }

        public double Long { get; set; }

        public string PlaceId { get; set; }

        public object BindingContext { get; set; }

        // Replaces the port statuses of the point with this place id (for a cluster, one of its hidden points).
        public abstract void UpdatePorts(string placeId, List<int> portStatuses);
    }

    public class MapPoint : MapPointBase
    {
        public List<int> HiddenPorts { get; set; } = new List<int>();

        public override void UpdatePorts(string placeId, List<int> portStatuses)
        {
            if (PlaceId == null || PlaceId == placeId)
            {
                PlaceId = placeId;
                HiddenPorts = new List<int>(portStatuses ?? new List<int>());
            }
        }

        // Same port statuses, in any order.
        public static bool MapPointsPortsEquals(MapPoint first, MapPoint second)
        {
            IEnumerable<int> a = first.HiddenPorts ?? new List<int>();
            IEnumerable<int> b = second.HiddenPorts ?? new List<int>();
            return a.OrderBy(s => s).SequenceEqual(b.OrderBy(s => s));
        }
    }

    public class MapCluster : MapPointBase
    {
        internal MapCluster(IList<MapPointBase> points)
        {
            foreach (MapPointBase point in points)
            {
                HiddenPoints[point.PlaceId ?? string.Empty] = point;
            }
            Lat = points.Average(p => p.Lat);
            Long = points.Average(p => p.Long);
        }

        public IDictionary<string, MapPointBase> HiddenPoints { get; } = new Dictionary<string, MapPointBase>();

        public int PortsCount => Ports().Count();

        public override void UpdatePorts(string placeId, List<int> portStatuses)
        {
            if (placeId != null && HiddenPoints.TryGetValue(placeId, out MapPointBase point))
            {
                point.UpdatePorts(placeId, portStatuses);
            }
        }

        // Share of the cluster's ports in each status, as fractions that add up to 1.
        public IDictionary<int, double> GetPortStatusesPercents()
        {
            List<int> ports = Ports().ToList();
            return ports.GroupBy(s => s).ToDictionary(g => g.Key, g => (double)g.Count() / ports.Count);
        }

        public static bool ClustersPortsEquals(MapCluster cluster, int oldPortsCount, IDictionary<int, double> oldPercents)
        {
            IDictionary<int, double> percents = cluster.GetPortStatusesPercents();
            if (cluster.PortsCount != oldPortsCount || percents.Count != oldPercents.Count)
            {
                return false;
            }
            return percents.All(p => oldPercents.TryGetValue(p.Key, out double old) && Math.Abs(old - p.Value) < 1e-9);
        }

        private IEnumerable<int> Ports()
        {
            foreach (MapPointBase point in HiddenPoints.Values)
            {
                if (point is MapPoint mapPoint && mapPoint.HiddenPorts != null)
                {
                    foreach (int status in mapPoint.HiddenPorts)
                    {
                        yield return status;
                    }
                }
            }
        }
    }
}
