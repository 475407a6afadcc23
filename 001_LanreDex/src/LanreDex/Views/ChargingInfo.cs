/*
 * Builds a scrollable help page in code: six resource texts, each pair a charging mode's name and
 * then its explanation, are stacked as labels over the theme's background.
 */
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// Help page opened from the main menu and the settings: explains the three charging modes.
    /// </summary>
    public class ChargingInfo : ContentPage
    {
        public ChargingInfo()
        {
            Title = Res.ChargingResource.Charging;
            // Colors are set as dynamic resources, not fixed values, so the page and its labels
            // follow a theme change while the page is open.
            SetDynamicResource(BackgroundColorProperty, "mainBackgroundColor");

            var stack = new StackLayout { Padding = new Thickness(20), Spacing = 10 };
            foreach (var text in new[]
            {
                Resource.TextChargeByKwh, Resource.TextChargeByKwhInfo,
                Resource.TextChargeByTime, Resource.TextChargeByTimeInfo,
                Resource.TextOpenCharge, Resource.TextOpenChargeInfo
            })
            {
                var label = new Label { Text = text };
                label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
                stack.Children.Add(label);
            }

            Content = new ScrollView { Content = stack };
        }
    }
}
