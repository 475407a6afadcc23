/*
 * Declares a platform keyboard service: an event when the keyboard shows, plus a way to hide it.
 */
using System;

namespace LanreDex.Helpers
{
    public interface IKeyboardInteractions
    {
        event EventHandler KeyboardIsShown;
        void HideKeyboard();
    }
}
