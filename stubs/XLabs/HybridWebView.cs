// Stand-in for the XLabs.Forms package (not served by NuGet here): only the members LanreDex calls; a headless web view that prints the page it opens and keeps its scripts and callbacks.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Serialization;

namespace XLabs
{
    // Keeps the namespace in the assembly so the app's `using` line compiles.
    internal static class NamespaceMarker
    {
    }
}

namespace XLabs.Ioc
{
    // Keeps the namespace in the assembly so the app's `using` line compiles.
    internal static class NamespaceMarker
    {
    }
}

namespace XLabs.Serialization
{
    public interface IJsonSerializer
    {
    }

    public class SystemJsonSerializer : IJsonSerializer
    {
    }
}

namespace XLabs.Forms.Controls
{
    public class HybridWebView : View
    {
        private readonly Dictionary<string, Action<string>> callbacks = new Dictionary<string, Action<string>>();
        private readonly List<string> injectedScripts = new List<string>();
        private WebViewSource source;

        public HybridWebView(IJsonSerializer jsonSerializer)
        {
        }

        // Raised by a browser when a page has loaded; there is none here, so only a driver could.
        public event EventHandler LoadFinished;

        public WebViewSource Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                if (value is UrlWebViewSource url)
                {
                    Console.Out.WriteLine("open: " + url.Url);
                }
            }
        }

        public IReadOnlyList<string> InjectedScripts => injectedScripts;

        public void InjectJavaScript(string script)
        {
            injectedScripts.Add(script);
        }

        public void RegisterCallback(string name, Action<string> callback)
        {
            callbacks[name] = callback;
        }

        // Driver entry point: the page calls Native(name, data).
        public bool InvokeCallback(string name, string data)
        {
            if (!callbacks.TryGetValue(name, out Action<string> callback))
            {
                return false;
            }
            callback(data);
            return true;
        }
    }
}
