/*
 * Builds a DataTemplate for the charging screen that draws a battery gauge for each bound item.
 * The gauge is a rounded frame whose inner green fill takes its width from the item's Width value.
 * A label showing Battery, in the colour from TextColor, and an SVG icon from BatterySvg sit on
 * top of the bar.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using GoogleMaps.Clustering;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Xamarin.Forms.GoogleMaps;
using Plugin.Messaging;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using static FFImageLoading.Config.Configuration;
using LanreDex.Services;
using Plugin.Connectivity;

namespace LanreDex.Views
{
	public partial class ChargingProcessView : ContentPage
	{
		private DataTemplate CreateProgressBarTemplate()
		{
			// The factory lambda runs once for each item the template is applied to, so every item
			// gets its own new views and bindings.
			return new DataTemplate(() =>
			{
				var progressBarGrid1 = new Grid
				{
					StyleId = "ProgressBarGrid1",
					ColumnSpacing = 0,
					RowSpacing = 0,
					Margin = new Thickness(0, 0, 0, 0),
					HorizontalOptions = LayoutOptions.Center
				};
				// Row 2 only has effect when this grid's parent is a Grid; there it puts the gauge
				// in that parent's third row.
				Grid.SetRow(progressBarGrid1, 2);
				// The star widths 2:6:2 give the gauge the middle 60% of the available width,
				// centred between two equal margins.
				progressBarGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				progressBarGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
				progressBarGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				progressBarGrid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				progressBarGrid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var progressBarGrid = new Grid
				{
					StyleId = "ProgressBarGrid",
					HeightRequest = 30,
					Margin = new Thickness(0, 4, 0, 0)
				};
				Grid.SetColumn(progressBarGrid, 1);
				Grid.SetRow(progressBarGrid, 0);

				var progressBar = new Frame
				{
					StyleId = "ProgressBar",
					HasShadow = false,
					HeightRequest = 10,
					CornerRadius = 9,
					BackgroundColor = Color.Green,
					Padding = new Thickness(0, 0, 0, 0),
					Margin = new Thickness(1, 1, 1, 1),
					HorizontalOptions = LayoutOptions.Start
				};
				// "Width" is read from the item's BindingContext, not from the frame's own width.
				// With Start alignment, a larger value extends the fill rightward from the left
				// edge.
				progressBar.SetBinding(VisualElement.WidthRequestProperty, "Width");

				var progressBarBackground = new Frame
				{
					StyleId = "ProgressBarBackground",
					HasShadow = false,
					HeightRequest = 50,
					WidthRequest = 50,
					CornerRadius = 10,
					BorderColor = Color.Gray,
					BackgroundColor = Color.Transparent,
					Padding = new Thickness(0, 0, 0, 0),
					Content = progressBar
				};
				// The background and battery stack share cell 0,0. The stack is added later, so it
				// is drawn over the bar.
				progressBarGrid.Children.Add(progressBarBackground);

				var batteryStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					HorizontalOptions = LayoutOptions.Center
				};

				var labelProcent = new Label
				{
					StyleId = "labelProcent",
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(20, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0)
				};
				labelProcent.SetBinding(Label.TextProperty, "Battery");
				labelProcent.SetBinding(Label.TextColorProperty, "TextColor");
				batteryStack.Children.Add(labelProcent);

				var batterySvg = new SvgCachedImage
				{
					StyleId = "BatterySvg",
					HeightRequest = 22,
					WidthRequest = 22,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Aspect = Aspect.AspectFit
				};
				// CachedImage.SourceProperty is inherited by SvgCachedImage, so this binding sets
				// the icon source.
				batterySvg.SetBinding(CachedImage.SourceProperty, "BatterySvg");
				batteryStack.Children.Add(batterySvg);

				progressBarGrid.Children.Add(batteryStack);
				progressBarGrid1.Children.Add(progressBarGrid);

				return progressBarGrid1;
			});
		}
	}
}
