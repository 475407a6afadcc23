using System;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    /// <summary>
    /// The soft keyboard: this device shows none, so there is nothing to hide and it is never shown.
    /// </summary>
    public class KeyboardInteractions : IKeyboardInteractions
    {
        public event EventHandler KeyboardIsShown;

        public void HideKeyboard()
        {
        }
    }
}
