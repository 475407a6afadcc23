/*
 * Gives a custom rounded button on Android a background built from two rounded GradientDrawables,
 * one for the normal state and one for the pressed state, combined in a StateListDrawable. Once
 * the element is attached, both its size changes and its own change event lead to
 * Button_SizeChanged. That method rebuilds the whole background from the element's current radius
 * and colors.
 */
using System;
using LanreDex.Droid;
using LanreDex.Helpers;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RoundedButton), typeof(RoundedButtonRenderer))]

namespace LanreDex.Droid
{
    public class RoundedButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Both drawables are replaced on every rebuild, so only the latest pair is kept.
        /// </summary>
        GradientDrawable normal;
        GradientDrawable pressed;
        RoundedButton button;
        public RoundedButtonRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Control is null until a native view exists, so nothing is subscribed before then.
            if (Control != null)
            {
                button = (RoundedButton)e.NewElement;
                button.SizeChanged += Button_SizeChanged;
                ((RoundedButton)Element).RoundedButtonChanged += RoundedButtonRenderer_RoundedButtonChanged;
            }
        }

        private void RoundedButtonRenderer_RoundedButtonChanged()
        {
            Button_SizeChanged(null, null);
        }

        private void Button_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                float radius;
                // A radius of -1 means the radius comes from the current size: a 200 by 50 button
                // gets a radius of 50.
                if (((RoundedButton)Element).Radius == -1)
                {
                    radius = Math.Min((float)this.button.Width, (float)this.button.Height);
                }
                else
                {
                    radius = ((RoundedButton)Element).Radius;
                }

                normal = new Android.Graphics.Drawables.GradientDrawable();
                // Color.Default has all components at -1, so a button with no background color set
                // gets this fixed color.
                normal.SetColor(button.BackgroundColor.R == -1 && button.BackgroundColor.G == -1 && button.BackgroundColor.B == -1 ? Android.Graphics.Color.ParseColor("#ff2c2e2f") : button.BackgroundColor.ToAndroid());
                normal.SetCornerRadius(radius);

                pressed = new Android.Graphics.Drawables.GradientDrawable();
                // PressedColor must be a string that Color.ParseColor accepts.
                pressed.SetColor(Android.Graphics.Color.ParseColor(((RoundedButton)Element).PressedColor));
                pressed.SetCornerRadius(radius);

                var statelist = new StateListDrawable();
                // The pressed entry is added first because the first matching entry wins, and the
                // empty state set matches every state.
                statelist.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressed);
                statelist.AddState(new int[] { }, normal);

                this.Control.SetBackground(statelist);
                // Text colors other than white are not set here.
                if (((LanreDex.Helpers.RoundedButton)Element).TextColor == Xamarin.Forms.Color.White)
                {
                    Control.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
                }
            }
            catch
            {

            }
        }
    }
}
