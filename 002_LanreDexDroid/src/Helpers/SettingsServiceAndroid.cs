/*
 * Opens the system location settings screen, starting it from the main activity instance.
 */
using Android.Content;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    public class SettingsServiceAndroid : ISettingsService
    {
        void ISettingsService.OpenSettings()
        {
            MainActivity.Instance.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
