// Stand-in for the Stormlion.PhotoBrowser package (not served by NuGet here): only the members LanreDex calls.
using System.Collections.Generic;

namespace Stormlion.PhotoBrowser
{
    /// <summary>A photo viewer's settings; LanreDex fills it but never shows it.</summary>
    public class PhotoBrowser
    {
        public bool EnableGrid { get; set; }

        public List<Photo> Photos { get; set; }
    }

    public class Photo
    {
        public string URL { get; set; }
    }
}
