// Stand-in for Mono.Android's Android.OS: Bundle, Process and Environment (called members only).
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        /// <summary>Killing this app's own process ends the device program at once.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                DeviceScreen.End("killed");
            }
        }
    }

    /// <summary>Imported with "using static" only; none of its members are called.</summary>
    public static class Environment
    {
    }
}
