/*
 * Declares short and long toasts, plus cancellation, each tied to a navigation stack.
 */
using Xamarin.Forms;

namespace LanreDex.Helpers
{
    public interface IToast
    {
        void ToastShort(INavigation navigation, string message);
        void ToastLong(INavigation navigation, string message);
        void CancelToast(INavigation navigation);
    }
}
