/*
 * Builds a radio-button list from a sequence of strings and keeps a single selected index. Setting
 * ItemsSource copies the strings, clears MainStack and adds one horizontal row per item. Each row
 * holds an AbsoluteLayout with an "off" image and an "on" image at the same spot, followed by a
 * label. The selected row is shown by making its "on" image visible. Tapping a row sets
 * SelectedIndex, which raises CheckedChanged with the new index. When SettingsView raises
 * PropertyChanged, every image and label created so far is refreshed from the application
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomRadioButton : ContentView
	{
		public int LabelFontSize { get; set; } = Device.RuntimePlatform == Device.iOS ? 17 : 17;
		int selectedIndex;
		List<string> dataList;
		public double RadioButtonImageSize { get; set; } = 25;
		/// <summary>
		/// These sets collect the images and labels of each row built, so a resource change can
		/// restyle them all in one pass. Clearing MainStack does not remove entries from them.
		/// </summary>
		HashSet<Image> radioButtonOffImgSet = new HashSet<Image>();
		HashSet<Image> radioButtonOnImgSet = new HashSet<Image>();
		HashSet<Label> radioButtonLabels = new HashSet<Label>();
		public CustomRadioButton()
		{
			InitializeComponent();
			SettingsView.PropertyChanged += SettingsView_PropertyChanged;
		}

		public event EventHandler<int> CheckedChanged;

		public int SelectedIndex
		{
			get => selectedIndex;
			set
			{
				// A null list or an out-of-range value is ignored without an error. Setting the
				// current index again does nothing and raises no event.
				if (dataList != null && value >= 0 && value < dataList.Count)
				{
					if (selectedIndex != value)
					{
						((AbsoluteLayout)((StackLayout)MainStack?.Children[selectedIndex]).Children[0]).Children[1].IsVisible = false;
						selectedIndex = value;
						((AbsoluteLayout)((StackLayout)MainStack?.Children[selectedIndex]).Children[0]).Children[1].IsVisible = true;
						CheckedChanged?.Invoke(this, selectedIndex);
					}
				}
			}
		}
		public IEnumerable<string> ItemsSource
		{
			get => dataList;
			set
			{

				dataList = value != null ? value.ToList<string>() : null;
				SelectedIndex = 0;
				MainStack.Children.Clear();
				if (dataList != null)
				{
					AddRadioButtons(dataList);

					// The setter skips unchanged indexes. When selectedIndex is already 0, the new
					// first row's "on" image is made visible here directly.
					if (dataList.Count > 0)
					{
						((AbsoluteLayout)((StackLayout)MainStack?.Children[selectedIndex]).Children[0]).Children[1].IsVisible = true;

					}
				}

			}
		}

		private void SettingsView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var radioButtonOff = Application.Current.Resources["customButtonOff"] as string;
			var radioButtonOn = Application.Current.Resources["customButtonOn"] as string;
			var labelTextColor = (Color)Application.Current.Resources["mainTextColor"];

			foreach (var radioButtonOffImg in radioButtonOffImgSet)
			{
				radioButtonOffImg.Source = radioButtonOff;
			}

			foreach (var radioButtonOnImg in radioButtonOnImgSet)
			{
				radioButtonOnImg.Source = radioButtonOn;
			}

			foreach (var label in radioButtonLabels)
			{
				label.TextColor = labelTextColor;
			}
		}
		StackLayout CreateStackWithRadioButton(string labelText, int index)
		{
			var mainStack = new StackLayout { Orientation = StackOrientation.Horizontal };
			// The row index is stored in BindingContext so OnClickRadioButton can unbox it back to
			// an int.
			mainStack.BindingContext = index;

			var radioButtonOff = new Image { Source = Application.Current.Resources["customButtonOff"] as string, HeightRequest = RadioButtonImageSize, WidthRequest = RadioButtonImageSize, HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center }, VerticalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center } };
			var radioButtonOn = new Image { Source = Application.Current.Resources["customButtonOn"] as string, HeightRequest = RadioButtonImageSize, WidthRequest = RadioButtonImageSize, IsVisible = false, HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center }, VerticalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center } };
			radioButtonOffImgSet.Add(radioButtonOff);
			radioButtonOnImgSet.Add(radioButtonOn);

			var label = new Label { Text = labelText, TextColor = (Color)Application.Current.Resources["mainTextColor"], FontSize = Device.RuntimePlatform == Device.iOS ? 17 : 17, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
			radioButtonLabels.Add(label);
			label.FontFamily = "Roboto-Light.ttf#Roboto-Light";
			var innerStack = new AbsoluteLayout();
			// Both images sit at (0,0) with auto size, so the "on" image covers the "off" image.
			// Adding "off" first puts "on" at index 1, where SelectedIndex expects it.
			AbsoluteLayout.SetLayoutBounds(radioButtonOff, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(radioButtonOn, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			innerStack.Children.Add(radioButtonOff);
			innerStack.Children.Add(radioButtonOn);
			mainStack.Children.Add(innerStack);
			mainStack.Children.Add(label);

			// The tap gesture is attached to the whole row, so tapping either the image or the
			// label selects it.
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += OnClickRadioButton;
			mainStack.GestureRecognizers.Add(tapGesture);

			return mainStack;

		}

		void OnClickRadioButton(object sender, EventArgs e)
		{
			var mainStack = (StackLayout)sender;

			SelectedIndex = (int)mainStack.BindingContext;
		}

		void AddRadioButtons(List<string> listData)
		{
			for (var rbIndex = 0; rbIndex < listData.Count; rbIndex++)
			{
				// MainStack is cleared before this runs, so rbIndex matches the row's position
				// among MainStack's children.
				MainStack.Children.Add(CreateStackWithRadioButton(listData[rbIndex], rbIndex));
			}
		}
	}
}
