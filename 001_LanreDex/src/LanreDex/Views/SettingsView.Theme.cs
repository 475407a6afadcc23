using System.ComponentModel;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// The theme members that SetTheme and the other pages use: the current theme and the flags
    /// that tell the menu and the port circles to redraw.
    /// </summary>
    public partial class SettingsView
    {
        public enum Theme
        {
            SystemTheme,
            White,
            Black
        }

        public static Theme CurrTheme { get; set; }
        public static bool IsThemeChangedForMenu { get; set; }
        public static bool IsThemeChangedForPortCircles { get; set; }
        public static new event PropertyChangedEventHandler PropertyChanged;

        bool isAppearing;
    }
}
