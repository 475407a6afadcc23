/*
 * Reads the screen density factor from the system display metrics and uses it to turn
 * density-independent units into pixels.
 */
using Android.App;
using Android.Content.Res;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    public class ScreenHelper : IScreenHelper
    {
        double IScreenHelper.GetDensity()
        {
            return Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }

        double IScreenHelper.GetPixelsFromDpi(double dpi)
        {
            // With a density of 2.0, an input of 10 gives 20 pixels.
            return dpi * Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }
    }
}
