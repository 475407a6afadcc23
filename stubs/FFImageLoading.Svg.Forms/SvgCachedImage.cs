// Stand-in for the FFImageLoading.Svg.Forms package (not served by NuGet here): only the members LanreDex calls.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}

// Namespaces the app imports without using anything from them.
namespace FFImageLoading.Transformations
{
    internal static class Unused
    {
    }
}

namespace FFImageLoading.Config
{
    public static class Configuration
    {
    }
}
