/*
 * Entry that carries a background tint color string, white by default, and raises a change event
 * for a listener. SendBackgroundTintListColorChanged stores the new color before notifying, so a
 * handler that reads the property sees the new value.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
            BackgroundTintListColor = "#FFFFFF";
        }

        #region Events

        public event BackgroundTintListColorChangedDelegate BackgroundTintListColorChangedEvent
        {
            // Subscribes only when no handler is attached, so the event holds at most one handler.
            // Later subscriptions are dropped until that handler is removed or ClearEvents runs.
            add
            {
                if (BackgroundTintListColorChanged == null)
                {
                    BackgroundTintListColorChanged += value;
                }
            }
            remove
            {
                BackgroundTintListColorChanged -= value;
            }
        }

        private event BackgroundTintListColorChangedDelegate BackgroundTintListColorChanged;

        #endregion

        public string BackgroundTintListColor
        {
            get;
            set;
        }

        public void SendBackgroundTintListColorChanged(string color)
        {
            BackgroundTintListColor = color;
            BackgroundTintListColorChanged?.Invoke(color);
        }

        public void ClearEvents()
        {
            BackgroundTintListColorChanged = null;
        }
    }
}
