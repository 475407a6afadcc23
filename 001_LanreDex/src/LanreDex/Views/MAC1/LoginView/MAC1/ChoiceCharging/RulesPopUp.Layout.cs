/*
 * Builds the popup's view tree in code: title, templated rule list, tariff rows and buttons.
 */
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Sharpnado.Shades;
using Xamarin.Forms;

namespace LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging
{
	public partial class RulesPopUp : PopupPage
	{
		/// <summary>
		/// Tapping anywhere on the frame also fires CloseType_Clicked.
		/// </summary>
		private void InitializeComponent()
		{
			CloseWhenBackgroundIsClicked = true;

			this.Resources.Add("RuleItem", new DataTemplate(() =>
			{
				AnimationView animationIdle = new AnimationView()
				{
					Animation = "INFO.json",
					HeightRequest = 35,
					WidthRequest = 35,
					RepeatMode = RepeatMode.Reverse
				};

				var labelRule = new Label
				{
					Style = Application.Current.Resources["NormalLabelStyle"] as Style,
					FontFamily = Application.Current.Resources["FontsRobotMedium"] as string,
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				labelRule.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
				labelRule.SetBinding(Label.TextProperty, "Rule");

				var stkIdle = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				stkIdle.Children.Add(animationIdle);
				stkIdle.Children.Add(labelRule);

				return new ViewCell { View = stkIdle };
			}));

			Main = new Frame
			{
				CornerRadius = 10,
				HeightRequest = 330,
				WidthRequest = 300,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HasShadow = false
			};
			Main.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
			Main.SetDynamicResource(BackgroundColorProperty, "mainBackgroundColor");
			var closeTap = new TapGestureRecognizer();
			closeTap.Tapped += CloseType_Clicked;
			Main.GestureRecognizers.Add(closeTap);

			var stkGeneral = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};

			var header = new StackLayout
			{
				Padding = new Thickness(5, 0)
			};

			var stkTitle = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};

			AnimationView animation = new AnimationView()
			{
				Animation = "INFO.json",
				RepeatMode = RepeatMode.Reverse,
				HeightRequest = 35,
				WidthRequest = 35
			};
			stkTitle.Children.Add(animation);

			TitleLabel = new Label
			{
				IsVisible = true,
				FontAttributes = FontAttributes.Bold,
				Style = Application.Current.Resources["BoldLabelStyle"] as Style,
				FontSize = Device.RuntimePlatform == "iOS" ? 17:17,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontFamily = "Bold"
			};
			TitleLabel.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			stkTitle.Children.Add(TitleLabel);

			AnimationView animationEnd = new AnimationView()
			{
				Animation = "INFO.json",
				HeightRequest = 35,
				WidthRequest = 35,
				RepeatMode = RepeatMode.Reverse
			};
			stkTitle.Children.Add(animationEnd);

			header.Children.Add(stkTitle);

			var separator = new BoxView
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Opacity = 0.1,
				HeightRequest = 2,
				Margin = new Thickness(0, 10, 0, 0)
			};
			separator.SetDynamicResource(BackgroundColorProperty, "mainTextColor");
			header.Children.Add(separator);

			stkGeneral.Children.Add(header);

			var rules = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Padding = new Thickness(5, 10),
				Margin = new Thickness(0, 0, 0, 15)
			};

			// The rows are RuleItems, which CreateRuleItemTemplate binds.
			this.Resources["RuleItem"] = CreateRuleItemTemplate();
			ListViewItem = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true,
				Margin = new Thickness(5, 5, 5, 0),
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = (DataTemplate)this.Resources["RuleItem"]
			};
			ListViewItem.SetDynamicResource(BackgroundColorProperty, "mainBackgroundColor");
			rules.Children.Add(ListViewItem);

			OriginStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 10, 0, 10)
			};

			TariffLabelOrigin = new Label
			{
				FontFamily = Application.Current.Resources["FontsRobotMedium"] as string,
				FontSize = 12,
				Style = Application.Current.Resources["NormalLabelStyle"] as Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			TariffLabelOrigin.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			OriginStack.Children.Add(TariffLabelOrigin);

			TariffLabelOriginPrice = new Label
			{
				FontFamily = Application.Current.Resources["FontsRobotMedium"] as string,
				FontSize = 12,
				Style = Application.Current.Resources["NormalLabelStyle"] as Style,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			TariffLabelOriginPrice.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			OriginStack.Children.Add(TariffLabelOriginPrice);

			rules.Children.Add(OriginStack);

			IdleStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 10, 0, 10)
			};

			TariffLabel = new Label
			{
				FontFamily = Application.Current.Resources["FontsRobotMedium"] as string,
				FontSize = 12,
				Margin = new Thickness(-3, 0, 0, 0),
				Style = Application.Current.Resources["NormalLabelStyle"] as Style,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			TariffLabel.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			IdleStack.Children.Add(TariffLabel);

			TariffLabelPrice = new Label
			{
				FontFamily = Application.Current.Resources["FontsRobotMedium"] as string,
				FontSize = 12,
				Style = Application.Current.Resources["NormalLabelStyle"] as Style,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			TariffLabelPrice.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			IdleStack.Children.Add(TariffLabelPrice);

			rules.Children.Add(IdleStack);

			stkGeneral.Children.Add(rules);

			StackLayout buttons = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 15
			};

			Shadows shadowbuton = new Shadows
			{
				CornerRadius = 10,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 250
			};

			Shade shade = new Shade
			{
				BlurRadius = 10,
				Opacity = 0.5,
				Offset = new Point(1, 3)
			};
			shade.SetDynamicResource(Shade.ColorProperty, "shadowColor");

			Shade shade2 = new Shade
			{
				BlurRadius = 10,
				Opacity = 0.5,
				Offset = new Point(3, 0)
			};
			shade2.SetDynamicResource(Shade.ColorProperty, "shadowColor");

			shadowbuton.Shades = new[] { shade, shade2 };

			ButtonOK = new Button
			{
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.FromRgb(65, 162, 80),
				FontSize = Device.RuntimePlatform == "iOS" ? 17:17,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				CornerRadius = 10,
				FontFamily = Application.Current.Resources["FontsRobotMedium"] as string
			};
			ButtonOK.Clicked += ButtonOK_Clicked;
			shadowbuton.Content = ButtonOK;

			buttons.Children.Add(shadowbuton);

			ButtonDontShow = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 0),
				FontSize = Device.RuntimePlatform == "iOS" ? 17:17,
				Style = Application.Current.Resources["BoldLabelStyle"] as Style,
				Opacity = 0.7,
				FontAttributes = FontAttributes.Bold,
				TextDecorations = TextDecorations.Underline,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			ButtonDontShow.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			var NotshowTap = new TapGestureRecognizer();
			NotshowTap.Tapped += ButtonDontShow_Clicked;
			ButtonDontShow.GestureRecognizers.Add(NotshowTap);

			buttons.Children.Add(ButtonDontShow);

			stkGeneral.Children.Add(buttons);

			Main.Content = stkGeneral;
			Content = Main;
		}
	}
}
