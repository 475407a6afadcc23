/*
 * INavigation extensions that act on the popup plugin's global stack. One removes every popup
 * except loading pages, one removes only loading pages, and one pops the top popup. Every
 * exception is swallowed, so callers get no failure signal.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using LanreDex.Views;
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public static class MyNavigationExtension
    {
        public static async Task PopAllPopups(this INavigation sender, bool animate = true)
        {
            try
            {
                // Walks from the top index down, so removing a page cannot shift the indices still
                // to be visited.
                for (var i = PopupNavigation.PopupStack.Count - 1; i >= 0; i--)
                {
                    // The comparison is an exact type match, so subclasses of LoadingPage are
                    // removed as well.
                    if (PopupNavigation.PopupStack[i].GetType() != typeof(LoadingPage))
                    {
                        await PopupNavigation.RemovePageAsync(PopupNavigation.PopupStack[i], false);
                    }
                }
            }
            catch
            {
            }
        }

        public static async Task PopAllLoadingPagePopups(this INavigation sender, bool animate = true)
        {
            try
            {
                for (var i = PopupNavigation.PopupStack.Count - 1; i >= 0; i--)
                {
                    if (PopupNavigation.PopupStack[i].GetType() == typeof(LoadingPage))
                    {
                        await PopupNavigation.RemovePageAsync(PopupNavigation.PopupStack[i], false);
                    }
                }
            }
            catch
            {
            }
        }

        public static async Task PopPopup(this INavigation sender, bool animate = true)
        {
            try
            {
                // An empty stack is skipped instead of calling PopAsync.
                if (PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.PopAsync(animate);
                }
            }
            catch
            {
            }
        }
    }
}
