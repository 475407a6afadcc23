// Stand-in for the Microsoft.AppCenter.Analytics package (not served by NuGet here): only the members LanreDex calls.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>Events are not sent anywhere.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
