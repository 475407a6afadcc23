/*
 * Declares screen metrics: the display density, and a conversion from dpi to pixels.
 */
namespace LanreDex.Helpers
{
    public interface IScreenHelper
    {
        double GetDensity();
        double GetPixelsFromDpi(double dpi);
    }
}
