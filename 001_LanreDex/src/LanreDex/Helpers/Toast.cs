/*
 * Toast helpers that pass messages to the platform IToast service on the main thread. They do
 * nothing while the app is sleeping or when no service is registered.
 */
using System;
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public static class Toast
    {
        /// <summary>
        /// Shows a native toast with string message according to our standards.
        /// </summary>
        public static void ToastShort(INavigation navigation, String message)
        {
            try
            {
                // A null navigation or a null message is ignored here rather than passed on.
                if (!App.IsApplicationSleeping && null != navigation && null != message)
                {
                    Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            DependencyService.Get<IToast>()?.ToastShort(navigation, message);
                        }
                    );
                }
            }
            catch(Exception ex)
            {
                // Only errors thrown while scheduling reach this catch; an exception inside the
                // queued lambda happens later, outside this try.
                Console.WriteLine("Toast error :" + ex.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a native toast with string message according to our standards.
        /// </summary>
        public static void ToastLong(INavigation navigation, String message)
        {
            // The navigation and message go to the service as given.
            if (!App.IsApplicationSleeping)
            {
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        DependencyService.Get<IToast>()?.ToastLong(navigation, message);
                    }
                );
            }
        }

        /// <summary>
        /// Cancels the currently displayed toast.
        /// </summary>
        public static void CancelToast(INavigation navigation)
        {
            if (!App.IsApplicationSleeping)
            {
                Device.BeginInvokeOnMainThread(
    () =>
    {
        DependencyService.Get<IToast>()?.CancelToast(navigation);
    }
);
            }
        }
    }
}
