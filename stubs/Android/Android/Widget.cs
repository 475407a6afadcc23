// Stand-in for Mono.Android's Android.Widget: Toast and the native Button (called members only).
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        private readonly string text;
        private readonly ToastLength duration;
        private DeviceToast shown;

        private Toast(string text, ToastLength duration)
        {
            this.text = text;
            this.duration = duration;
        }

        /// <summary>
        /// The context is ignored in this stub, unlike Android, whose toast uses it; nothing is
        /// drawn, and Show hands the text and length to DeviceScreen instead.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        /// <summary>Puts the text and its length on the device screen.</summary>
        public void Show()
        {
            shown = DeviceScreen.ShowToast(text, duration == ToastLength.Long);
        }

        public void Cancel()
        {
            if (shown != null)
            {
                DeviceScreen.CancelToast(shown);
            }
        }
    }

    /// <summary>The native button a ButtonRenderer draws.</summary>
    public class Button
    {
        public Button(Context context)
        {
        }

        public Drawable Background { get; private set; }

        public Android.Graphics.Color CurrentTextColor { get; private set; }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
            CurrentTextColor = color;
        }
    }
}
