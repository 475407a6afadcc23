// Stand-in for the Rg.Plugins.Popup package (not served by NuGet here): only the members LanreDex calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The popup stack: pages shown above the current page, the last one on top.
    /// Changes run on the main thread.
    /// </summary>
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>Raised after a popup was pushed or removed.</summary>
        public static event Action StackChanged;

        /// <summary>A snapshot of the stack, bottom first.</summary>
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        /// <summary>
        /// The animate argument is ignored in this stub, as it is in PopAsync; the library animates
        /// the popup out when it is true.
        /// </summary>
        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() => Remove(page));
        }

        public static Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage top;
                lock (stack)
                {
                    if (stack.Count == 0)
                    {
                        throw new InvalidOperationException("No popup is shown.");
                    }
                    top = stack[stack.Count - 1];
                }
                Remove(top);
            });
        }

        internal static Task PushAsync(PopupPage page)
        {
            return OnMainThread(() =>
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                lock (stack)
                {
                    if (stack.Contains(page))
                    {
                        throw new InvalidOperationException("The popup is already shown.");
                    }
                    stack.Add(page);
                }
                // The application as parent gives the popup its resources (DynamicResource).
                page.Parent = Application.Current;
                page.SendAppearing();
                StackChanged?.Invoke();
            });
        }

        internal static Task PopAllAsync()
        {
            return OnMainThread(() =>
            {
                foreach (var page in PopupStack)
                {
                    Remove(page);
                }
            });
        }

        private static void Remove(PopupPage page)
        {
            lock (stack)
            {
                if (!stack.Remove(page))
                {
                    throw new InvalidOperationException("The page is not in the popup stack.");
                }
            }
            page.SendDisappearing();
            page.Parent = null;
            StackChanged?.Invoke();
        }

        private static Task OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                return Device.InvokeOnMainThreadAsync(action);
            }
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }
}
