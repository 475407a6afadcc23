/*
 * Declares a platform service that closes the application.
 */
namespace LanreDex.Helpers
{
    public interface ICloseApp
    {
        void CloseApp();
    }
}
