using Android.App;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    public class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            Activity app = MainActivity.Instance;
            app.Finish();
            // FinishAffinity also finishes the activities below this one in the same task.
            app.FinishAffinity();
        }
    }
}
