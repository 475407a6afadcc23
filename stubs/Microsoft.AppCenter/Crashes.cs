// Stand-in for the Microsoft.AppCenter.Crashes package (not served by NuGet here): only the members LanreDex calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Writes the error to standard error on one line.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var text = exception == null ? "(null)" : exception.GetType().FullName + ": " + exception.Message;
            if (properties != null && properties.Count > 0)
            {
                text += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            var site = exception?.StackTrace?.Trim().Split('\n')[0].Trim();
            if (!string.IsNullOrEmpty(site))
            {
                text += " " + site;
            }
            Console.Error.WriteLine("[Crashes] " + text.Replace('\n', ' ').Replace("\r", ""));
        }
    }

    public class ErrorAttachmentLog
    {
    }
}
