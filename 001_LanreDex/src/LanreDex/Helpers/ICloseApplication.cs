/*
 * Declares a second, identically shaped platform service for closing the application.
 */
namespace LanreDex.Helpers
{
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
