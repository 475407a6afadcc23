/*
 * Button with a Radius of -1 by default and a pressed color string set in the constructor. Its
 * public event forwards to a private one, and RoundedButtonChangedInvoke raises that event with no
 * arguments, doing nothing when nobody listens.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class RoundedButton : Button
    {
        public int Radius { get; set; } = -1;

        public RoundedButton() : base()
        {
            PressedColor = "#2a6d35";
        }

        #region Events

        public event RoundedButtonChangedDelegate RoundedButtonChanged
        {
            add
            {
                RoundedButtonChangedEvent += value;
            }
            remove
            {
                RoundedButtonChangedEvent -= value;
            }
        }

        private event RoundedButtonChangedDelegate RoundedButtonChangedEvent;

        #endregion

        public string PressedColor { get; set; }

        public void RoundedButtonChangedInvoke()
        {
            RoundedButtonChangedEvent?.Invoke();
        }
    }
}
