// Stand-in for Mono.Android's Java.IO.File and the Java.Security namespace (called members only).
namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Security
{
    /// <summary>Only imported by the app; gives the namespace a type so the import resolves.</summary>
    internal static class NamespaceMarker
    {
    }
}
