/*
 * Carries one map search suggestion: its position, place identifier and display text.
 */
using Xamarin.Forms.GoogleMaps;

namespace LanreDex.Models
{
    public class MapSearchHint
    {
        public Position Location { get; set; }
        public string PlaceId { get; set; }
        public string Value { get; set; }
    }
}
