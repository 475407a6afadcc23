// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: headless platform services for Xamarin.Forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        private static readonly object subscriber = new object();
        private static bool initialized;

        public static bool IsInitialized => initialized;

        /// <summary>
        /// Installs the headless platform: main-thread loop, timers, device info, system resources,
        /// Application.Properties storage, and alerts, action sheets and prompts as device dialogs.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            // The idiom is always Phone in this stub, whereas Forms.Init on a device picks Tablet
            // when the screen's smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            DeviceScreen.AfterWork = PageTracker.Update;
            if (initialized)
            {
                return;
            }
            initialized = true;
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", (page, args) =>
            {
                // Alerts, action sheets and prompts become DeviceDialog entries that wait for
                // Answer or Dismiss rather than native dialogs; a dismissed alert gives false, a
                // dismissed action sheet gives its Cancel label and a dismissed prompt gives null.
                DeviceScreen.ShowDialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    button => args.SetResult(button == args.Accept), () => args.SetResult(false));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, "Xamarin.ShowActionSheet", (page, args) =>
            {
                var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel });
                DeviceScreen.ShowDialog("actionsheet", args.Title, null, buttons, button => args.SetResult(button), () => args.SetResult(args.Cancel));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, "Xamarin.SendPrompt", (page, args) =>
            {
                DeviceDialog dialog = null;
                dialog = DeviceScreen.ShowDialog("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    button => args.SetResult(button == args.Accept ? dialog.Input : null), () => args.SetResult(null));
                dialog.Input = args.InitialValue ?? string.Empty;
            });
        }
    }

    /// <summary>
    /// Does what renderers do on a phone: elements in the app are platform-enabled, the pages on
    /// screen are laid out on a 360x780 screen and get Appearing/Disappearing as they come and go.
    /// </summary>
    internal static class PageTracker
    {
        private static readonly HashSet<Element> hooked = new HashSet<Element>();
        private static List<Page> visible = new List<Page>();

        /// <summary>
        /// The screen is a fixed 360x780 in this stub, not the device's real size.
        /// </summary>
        public static Rectangle Bounds => new Rectangle(0, 0, 360, 780);

        public static void Attach(Element root)
        {
            if (hooked.Add(root))
            {
                root.DescendantAdded += (sender, e) => Enable(e.Element);
            }
            Enable(root);
            foreach (var element in root.Descendants())
            {
                Enable(element);
            }
        }

        /// <summary>The renderers made for the shown elements whose type has one registered (ExportRenderer).</summary>
        public static readonly ConditionalWeakTable<VisualElement, ButtonRenderer> Renderers = new ConditionalWeakTable<VisualElement, ButtonRenderer>();

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var type = Registrar.Registered.GetHandlerTypeForObject(visual);
                if (type != null && !Renderers.TryGetValue(visual, out _))
                {
                    var renderer = (ButtonRenderer)Activator.CreateInstance(type, DeviceScreen.Activity);
                    Renderers.Add(visual, renderer);
                    renderer.SetElement(visual);
                }
            }
        }

        /// <summary>Set once the app has started: pages appear only after OnStart, as on a phone.</summary>
        public static bool Started;

        public static void Update()
        {
            if (Application.Current == null || !Started)
            {
                return;
            }
            var chain = DeviceScreen.PageChain();
            var popups = DeviceScreen.Popups();
            var now = chain.Concat(popups).ToList();
            if (now.SequenceEqual(visible))
            {
                return;
            }
            var old = visible;
            visible = now;
            foreach (var page in old.Where(p => !now.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (var page in now)
            {
                Attach(page);
                LayoutPage(page);
            }
            foreach (var page in now.Where(p => !old.Contains(p)))
            {
                page.SendAppearing();
            }
        }

        private static void LayoutPage(Page page)
        {
            var side = new Rectangle(0, 0, 300, Bounds.Height);
            if (page is IFlyoutPageController flyout)
            {
                flyout.FlyoutBounds = side;
                flyout.DetailBounds = Bounds;
            }
            page.Layout(Bounds);
            page.ForceLayout();
        }
    }

    internal class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !DeviceScreen.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub, whereas on a device Xamarin.Forms follows the
        /// system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            DeviceScreen.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage();
        }

        /// <summary>
        /// In this stub this only writes an "open:" line to DeviceScreen.Output, whereas on a
        /// device the link is handed to another app.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            DeviceScreen.Output.WriteLine("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            using (ExecutionContext.SuppressFlow())
            {
                timer = new Timer(_ => DeviceScreen.PostQuiet(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        timer.Dispose();
                    }
                }));
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            DeviceScreen.End("quit");
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) ? PageTracker.Bounds.Width : widthConstraint;
            string text = (view as Label)?.FormattedText?.ToString() ?? (view as Label)?.Text ?? (view as Button)?.Text;
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
            double textWidth = (text ?? string.Empty).Length * fontSize * 0.55;
            Size size;
            switch (view)
            {
                case Label label:
                    int lines = label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap
                        ? Math.Max(1, (int)Math.Ceiling(textWidth / Math.Max(1, width))) : 1;
                    size = new Size(Math.Min(textWidth, width), lines * fontSize * 1.3);
                    break;
                case Button button:
                    size = new Size(Math.Min(textWidth + 32, width), 48);
                    break;
                case Editor editor:
                    size = new Size(width, 96);
                    break;
                case InputView input:
                case Picker picker:
                case DatePicker datePicker:
                case TimePicker timePicker:
                case RadioButton radio:
                    size = new Size(width, 48);
                    break;
                case Switch toggle:
                    size = new Size(52, 32);
                    break;
                case Slider slider:
                case ProgressBar progress:
                    size = new Size(width, 32);
                    break;
                case WebView web:
                    size = new Size(width, 300);
                    break;
                default:
                    size = new Size(40, 40);
                    break;
            }
            return new SizeRequest(size, size);
        }
    }

    internal class HeadlessTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            using (ExecutionContext.SuppressFlow())
            {
                timer = new Timer(_ => DeviceScreen.PostQuiet(() => SendSignals()), null, 16, 16);
            }
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is a fixed 1080x2340 pixels at scale 3 in this stub, whereas on a device
        /// these values come from the display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(360, 780);

        public override double ScalingFactor => 3;
    }

    internal class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub returns an empty dictionary, so the system styles Xamarin.Forms on Android
        /// provides (TitleStyle, BodyStyle and the others) are missing.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Application.Properties kept in files/properties.json under the data folder, each value with
    /// its type so it comes back as what was stored.
    /// </summary>
    internal class PropertiesFile : IDeserializer
    {
        private static readonly object fileLock = new object();

        private static string FilePath => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "properties.json");

        /// <summary>
        /// Properties are kept as JSON in this stub, each key with its value's type name and
        /// invariant text, and DateTime values use the round-trip "o" format; null values are never
        /// written, and on reading, a key whose type name does not resolve is dropped.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            lock (fileLock)
            {
                if (File.Exists(FilePath))
                {
                    var stored = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
                    foreach (var pair in stored)
                    {
                        var type = Type.GetType(pair.Value[0]);
                        if (type != null)
                        {
                            result[pair.Key] = type == typeof(DateTime)
                                ? DateTime.Parse(pair.Value[1], null, System.Globalization.DateTimeStyles.RoundtripKind)
                                : System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(pair.Value[1]);
                        }
                    }
                }
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var stored = new Dictionary<string, string[]>();
            foreach (var pair in properties.Where(p => p.Value != null))
            {
                var value = pair.Value is DateTime date
                    ? date.ToString("o")
                    : System.ComponentModel.TypeDescriptor.GetConverter(pair.Value.GetType()).ConvertToInvariantString(pair.Value);
                stored[pair.Key] = new[] { pair.Value.GetType().FullName, value };
            }
            lock (fileLock)
            {
                File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(stored));
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The app's isolated storage: a folder under the data folder.
    /// </summary>
    internal class IsolatedStorage : IIsolatedStorageFile
    {
        private static string Full(string path) => Path.Combine(DeviceScreen.DataDir, "isolated", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
