/*
 * Routing effect resolved to the platform effect registered as "LanreDex.PanelShadowEffect". Its
 * radius, color and offsets are plain properties that raise no change notification.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("LanreDex.PanelShadowEffect")
        {
        }

        public float Radius
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }

        public float DistanceX
        {
            get;
            set;
        }

        public float DistanceY
        {
            get;
            set;
        }
    }
}
