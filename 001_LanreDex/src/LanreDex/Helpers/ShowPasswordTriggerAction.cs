using System.ComponentModel;
using Xamarin.Forms;

namespace LanreDex.Helpers
{
    /// <summary>
    /// Shows or hides a password: each click of the eye button flips HidePassword, which the
    /// password entry binds to, and swaps the button's icon.
    /// </summary>
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }
        public bool HidePassword { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void Invoke(ImageButton sender)
        {
            sender.Source = HidePassword ? ShowIcon : HideIcon;
            HidePassword = !HidePassword;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
        }
    }
}
