/*
 * Declares a platform service that opens the device's settings.
 */
namespace LanreDex.Helpers
{
    public interface ISettingsService
    {
        void OpenSettings();
    }
}
