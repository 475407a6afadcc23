/*
 * Shows short or long Android toasts, keeping only one visible at a time. Each new toast cancels
 * the previous one, so messages replace each other instead of queueing.
 */
using Android.App;
using Android.Widget;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Droid.Helpers
{
    public class Toast : IToast
    {
        /// <summary>
        /// volatile so that CancelToast, which reads without the lock, sees the latest toast.
        /// </summary>
        private volatile Android.Widget.Toast toast;
        readonly object showLock = new object();

        void IToast.ToastShort(INavigation navigation, string message)
        {
            // The lock serialises cancel-and-replace, so two calls at once cannot both show a
            // toast and lose track of one.
            lock (showLock)
            {
                toast?.Cancel();
                toast = Android.Widget.Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short);
                toast.Show();
            }
        }

        void IToast.ToastLong(INavigation navigation, string message)
        {
            lock (showLock)
            {
                toast?.Cancel();
                toast = Android.Widget.Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long);
                toast.Show();
            }
        }


        public void CancelToast(INavigation navigation)
        {
            // Does nothing when no toast has been shown yet.
            toast?.Cancel();
        }
    }
}
