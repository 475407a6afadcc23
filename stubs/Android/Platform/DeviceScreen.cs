// Stand-in for the Android device itself: its main (UI) thread loop, dialogs, toasts and the screen's text output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// A dialog on the screen, waiting for one of its buttons.
    /// </summary>
    public sealed class DeviceDialog
    {
        internal Action<string> OnAnswer;
        internal Action OnDismiss;

        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; }

        /// <summary>The text typed into a prompt; its accept button returns it.</summary>
        public string Input { get; set; }

        public bool IsPrompt => Kind == "prompt";

        /// <summary>Taps the button with this label (case-insensitive) and closes the dialog.</summary>
        public void Answer(string button)
        {
            var label = Buttons.FirstOrDefault(b => b == button)
                ?? Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (label == null)
            {
                throw new ArgumentException($"The dialog has no button \"{button}\".");
            }
            DeviceScreen.Run(() =>
            {
                if (DeviceScreen.CloseDialog(this))
                {
                    OnAnswer(label);
                }
            });
        }

        /// <summary>Closes the dialog as the back key does.</summary>
        public void Dismiss()
        {
            DeviceScreen.Run(() =>
            {
                if (DeviceScreen.CloseDialog(this))
                {
                    OnDismiss?.Invoke();
                }
            });
        }
    }

    /// <summary>
    /// A toast: its text and whether it was shown long or short.
    /// </summary>
    public sealed class DeviceToast
    {
        public string Text { get; internal set; }
        public bool IsLong { get; internal set; }
        public DateTime Shown { get; internal set; }
        public bool Cancelled { get; internal set; }

        public bool IsVisible => !Cancelled && DateTime.UtcNow - Shown < TimeSpan.FromSeconds(IsLong ? 3.5 : 2);
    }

    /// <summary>
    /// The headless device: one main thread whose SynchronizationContext posts back to it, so await
    /// continuations return to it, plus the dialogs, toasts and text output of the screen.
    /// </summary>
    public static class DeviceScreen
    {
        private sealed class Item
        {
            public Action Action;
            public bool Quiet;
            public ExecutionContext Context;
            public Work Owner;

            /// <summary>Background work, or work of a command whose wait timed out: it does not keep the device busy.</summary>
            public bool IsQuiet => Quiet || (Owner != null && Owner.Abandoned);
        }

        /// <summary>Counts the async void methods started by one driver command.</summary>
        private sealed class Work
        {
            public int Operations;
            public bool Abandoned;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                DeviceScreen.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                DeviceScreen.Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public override void OperationStarted()
            {
                var work = current.Value;
                if (work != null)
                {
                    Interlocked.Increment(ref work.Operations);
                }
            }

            public override void OperationCompleted()
            {
                var work = current.Value;
                if (work != null)
                {
                    Interlocked.Decrement(ref work.Operations);
                }
            }
        }

        private static readonly object gate = new object();
        private static readonly Queue<Item> queue = new Queue<Item>();
        private static readonly List<DeviceDialog> dialogs = new List<DeviceDialog>();
        private static readonly List<DeviceToast> toasts = new List<DeviceToast>();
        private static readonly AsyncLocal<Work> current = new AsyncLocal<Work>(OnWorkChanged);
        private static readonly Thread thread;
        private static ExecutionContext cleanContext;
        private static int runningNormal;
        private static DateTime lastNormal = DateTime.UtcNow;
        private static readonly List<Work> works = new List<Work>();
        private static bool sawAbandoned;
        private static bool sawLive;
        private static PropertyInfo popupStack;

        static DeviceScreen()
        {
            // The thread waits for this static constructor to finish before it touches the fields.
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new LoopContext());
                cleanContext = ExecutionContext.Capture();
                Loop();
            });
            thread.IsBackground = true;
            thread.Name = "main";
            thread.Start();
        }

        /// <summary>Where "open:", "dial:", "toast:" and other device lines go.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Ends the device program; tests may replace it.</summary>
        public static Action<int> Exit { get; set; } = code => Environment.Exit(code);

        /// <summary>Set once the app was killed or its activity finished.</summary>
        public static bool Ended { get; private set; }

        /// <summary>Exceptions that reached the main loop (an app crash on a phone).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>Runs after each main-loop item; the headless platform tracks pages here.</summary>
        internal static Action AfterWork;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>The app's data folder: LANREDEX_DATA_DIR, else ~/.lanredex.</summary>
        public static string DataDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("LANREDEX_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lanredex");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static IReadOnlyList<DeviceDialog> Dialogs
        {
            get
            {
                lock (gate)
                {
                    return dialogs.ToArray();
                }
            }
        }

        public static IReadOnlyList<DeviceToast> Toasts
        {
            get
            {
                lock (gate)
                {
                    return toasts.ToArray();
                }
            }
        }

        /// <summary>The activity the device launched.</summary>
        public static global::Android.App.Activity Activity { get; private set; }

        /// <summary>
        /// Makes the activity and runs its OnCreate on the main loop, as Android does; dialogs, toasts
        /// and crashes of an earlier launch are cleared.
        /// </summary>
        public static global::Android.App.Activity Launch(Func<global::Android.App.Activity> makeActivity)
        {
            lock (gate)
            {
                dialogs.Clear();
                toasts.Clear();
                Crashes.Clear();
                Ended = false;
            }
            Run(() =>
            {
                Activity = makeActivity();
                Activity.PerformCreate(null);
            });
            return Activity;
        }

        /// <summary>Queues an action on the main loop.</summary>
        public static void Post(Action action)
        {
            Enqueue(new Item { Action = action, Context = ExecutionContext.Capture(), Owner = current.Value });
        }

        /// <summary>Queues background work (timers, animation ticks) that does not keep the device busy.</summary>
        public static void PostQuiet(Action action)
        {
            Enqueue(new Item { Action = action, Quiet = true });
        }

        /// <summary>
        /// Runs an action on the main loop and waits for it; async void methods it starts are
        /// followed by WaitIdle.
        /// </summary>
        public static void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var work = new Work();
            lock (gate)
            {
                works.Add(work);
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    current.Value = work;
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new TargetInvocationException(error.Message, error);
            }
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => result = func());
            return result;
        }

        /// <summary>
        /// Waits until the loop has no work, the async void methods started by Run have ended (or a
        /// dialog waits for an answer), and nothing ran for settleMs. False on timeout; the methods
        /// still running then are not waited for again.
        /// </summary>
        public static bool WaitIdle(int timeoutMs = 10000, int settleMs = 150)
        {
            if (IsMainThread)
            {
                throw new InvalidOperationException("WaitIdle cannot run on the main loop.");
            }
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                lock (gate)
                {
                    bool quiet = runningNormal == 0 && queue.All(i => i.IsQuiet);
                    if (quiet)
                    {
                        works.RemoveAll(w => Volatile.Read(ref w.Operations) <= 0);
                    }
                    if (quiet && (works.Count == 0 || dialogs.Count > 0) && (DateTime.UtcNow - lastNormal).TotalMilliseconds >= settleMs)
                    {
                        return true;
                    }
                }
                Thread.Sleep(10);
            }
            lock (gate)
            {
                // What still runs now (an endless loop, say) is not waited for again.
                works.ForEach(w => w.Abandoned = true);
                works.Clear();
            }
            return false;
        }

        /// <summary>Puts a dialog on the screen; onAnswer runs on the main loop with the tapped label.</summary>
        public static DeviceDialog ShowDialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> onAnswer, Action onDismiss = null)
        {
            var dialog = new DeviceDialog
            {
                Kind = kind,
                Title = title,
                Message = message,
                Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray(),
                OnAnswer = onAnswer,
                OnDismiss = onDismiss,
            };
            lock (gate)
            {
                dialogs.Add(dialog);
            }
            return dialog;
        }

        internal static bool CloseDialog(DeviceDialog dialog)
        {
            lock (gate)
            {
                return dialogs.Remove(dialog);
            }
        }

        public static DeviceToast ShowToast(string text, bool isLong)
        {
            var toast = new DeviceToast { Text = text, IsLong = isLong, Shown = DateTime.UtcNow };
            lock (gate)
            {
                toasts.Add(toast);
                if (toasts.Count > 20)
                {
                    toasts.RemoveAt(0);
                }
            }
            Output.WriteLine($"toast: {text} ({(isLong ? "Long" : "Short")})");
            return toast;
        }

        public static void CancelToast(DeviceToast toast)
        {
            toast.Cancelled = true;
        }

        /// <summary>Ends the app, e.g. when its process is killed or its last activity finishes.</summary>
        public static void End(string reason)
        {
            Output.WriteLine(reason);
            Output.Flush();
            Ended = true;
            Exit(0);
        }

        /// <summary>The Rg.Plugins.Popup stack, bottom first (read by reflection: no build dependency).</summary>
        public static IReadOnlyList<Page> Popups()
        {
            popupStack = popupStack ?? Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup", false)?.GetProperty("PopupStack");
            var stack = popupStack?.GetValue(null) as System.Collections.IEnumerable;
            return stack == null ? new Page[0] : stack.OfType<Page>().ToArray();
        }

        /// <summary>
        /// The pages that fill the screen, outermost first: the top modal page (else MainPage), then
        /// each container's current page (a presented flyout before its detail; MasterDetailPage is a FlyoutPage).
        /// </summary>
        public static IReadOnlyList<Page> PageChain()
        {
            var list = new List<Page>();
            var root = Application.Current?.MainPage;
            var modal = root?.Navigation.ModalStack.LastOrDefault();
            AddChain(modal ?? root, list);
            return list;
        }

        private static void AddChain(Page page, List<Page> list)
        {
            if (page == null)
            {
                return;
            }
            list.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    AddChain(navigation.CurrentPage, list);
                    break;
                case FlyoutPage flyout:
                    if (flyout.IsPresented)
                    {
                        AddChain(flyout.Flyout, list);
                    }
                    AddChain(flyout.Detail, list);
                    break;
                case TabbedPage tabbed:
                    AddChain(tabbed.CurrentPage, list);
                    break;
                case CarouselPage carousel:
                    AddChain(carousel.CurrentPage, list);
                    break;
            }
        }

        private static void Enqueue(Item item)
        {
            lock (gate)
            {
                queue.Enqueue(item);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Notes, on the main thread, whose work the running item continues (an await restores it).</summary>
        private static void OnWorkChanged(AsyncLocalValueChangedArgs<Work> change)
        {
            if (Thread.CurrentThread == thread && change.CurrentValue != null)
            {
                sawAbandoned |= change.CurrentValue.Abandoned;
                sawLive |= !change.CurrentValue.Abandoned;
            }
        }

        private static void Loop()
        {
            while (true)
            {
                Item item;
                bool quiet;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(gate);
                    }
                    item = queue.Dequeue();
                    quiet = item.IsQuiet;
                    if (!quiet)
                    {
                        runningNormal++;
                    }
                    sawAbandoned = sawLive = false;
                }
                try
                {
                    ExecutionContext.Run(item.Context ?? cleanContext, _ =>
                    {
                        item.Action();
                        AfterWork?.Invoke();
                    }, null);
                }
                catch (Exception ex)
                {
                    Crashes.Add(ex);
                    Output.WriteLine("crash: " + ex);
                }
                finally
                {
                    if (!quiet)
                    {
                        lock (gate)
                        {
                            runningNormal--;
                            if (sawLive || !sawAbandoned)
                            {
                                lastNormal = DateTime.UtcNow;
                            }
                        }
                    }
                }
            }
        }
    }
}
