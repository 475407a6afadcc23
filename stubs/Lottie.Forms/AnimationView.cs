// Stand-in for the Lottie.Forms package (not served by NuGet here): only the members LanreDex calls.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode
    {
        Infinite,
        Reverse
    }

    /// <summary>A Lottie animation; headless, so it only keeps its settings.</summary>
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Infinite);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false);

        public event EventHandler Clicked;

        public string Animation
        {
            get { return (string)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        public RepeatMode RepeatMode
        {
            get { return (RepeatMode)GetValue(RepeatModeProperty); }
            set { SetValue(RepeatModeProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        /// <summary>Nothing is drawn headless, so there is nothing to play.</summary>
        public void PlayAnimation()
        {
        }

        /// <summary>A tap on the view, as the headless device sends it.</summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
