// Stand-in for the FFImageLoading.Forms package (not served by NuGet here): only the members LanreDex calls.
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// "resource://Name" is the embedded resource Name of whichever loaded assembly holds it;
    /// an absolute address is a UriImageSource; anything else is a file.
    /// </summary>
    public class ImageSourceConverter : TypeConverter
    {
        private const string ResourcePrefix = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            if (value.StartsWith(ResourcePrefix, StringComparison.OrdinalIgnoreCase))
            {
                var name = value.Substring(ResourcePrefix.Length);
                return ImageSource.FromStream(() => OpenResource(name));
            }
            Uri uri;
            if (Uri.TryCreate(value, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                return ImageSource.FromUri(uri);
            }
            return ImageSource.FromFile(value);
        }

        private static Stream OpenResource(string name)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .FirstOrDefault(a => a.GetManifestResourceNames().Contains(name));
            return assembly?.GetManifestResourceStream(name);
        }
    }
}
