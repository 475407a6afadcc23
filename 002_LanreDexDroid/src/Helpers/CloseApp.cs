using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Droid.Helpers
{
    public class CloseApp : ICloseApp
    {
        void ICloseApp.CloseApp()
        {
            // Ends this process at once, without finishing its activities first.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
