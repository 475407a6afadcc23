/*
 * Builds the page's layout in code: a header, a toolbar with back and add taps, RFID and
 * plug-and-charge sections that each scroll, and a hidden active-sessions button with a badge.
 * Fields keep the named elements, which are then registered in the page's name scope before the
 * grid becomes Content.
 */
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using LanreDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
	public partial class RfidsCardPage : ContentPage
	{
		RfidsCardPage This;
		Label LabelRfidsCard;
		Grid GridActiveButton;
		Grid RfidGrid;
		Label RfidCards;
		StackLayout StackAAddRfid;
		Label AddRfid;
		AnimationView AnimationViewPNC;
		SvgCachedImage RdidImg;
		StackLayout rfidScroll;
		BoxView SplitRow;
		Label PncLabel;
		Label PncLabelCCS2;
		StackLayout StackAAddPnc;
		Label PlugnChargelabel;
		SvgCachedImage PNCImage;
		StackLayout pncScroll;
		AbsoluteLayout ActiveSessionLayout;
		BadgeView.Shared.BadgeView ActiveSessionsButtonBadge2;

		/// <summary>
		/// Looks up an application-wide resource by key and casts it to T.
		/// </summary>
		static T StaticResource<T>(string key) => (T)Application.Current.Resources[key];

		void RegisterElementName(INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName(name, element);
			// An existing StyleId is kept; the registered name is used only when none is set.
			if (element.StyleId == null)
				element.StyleId = name;
		}

		/// <summary>
		/// Content is assigned last, after every named element is registered.
		/// </summary>
		private void InitializeComponent()
		{
			This = this;
			NavigationPage.SetHasNavigationBar(this, false);
			SetDynamicResource(BackgroundColorProperty, "mainBackgroundColor");

			var mainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipe.Swiped += OnSwipedLeft;
			mainGrid.GestureRecognizers.Add(swipe);
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = StaticResource<GridLength>("GridSize") });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.5, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92.5, GridUnitType.Star) });

			// Header background
			var headerBackground = new Grid { Margin = new Thickness(-5, -5, -5, 0) };
			Grid.SetRowSpan(headerBackground, 2);
			var headerButton = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsEnabled = false,
				IsVisible = false
			};
			headerButton.SetDynamicResource(Button.BorderColorProperty, "personalButtonBackground");
			headerButton.SetDynamicResource(BackgroundColorProperty, "personalButtonBackground");
			headerBackground.Children.Add(headerButton);
			var headerFrame = new MaterialFrame
			{
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS,
				Elevation = Device.RuntimePlatform == Device.Android ? 12 : Device.RuntimePlatform == Device.iOS ? 2 : 0
			};
			headerFrame.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
			headerFrame.SetDynamicResource(BackgroundColorProperty, "personalButtonBackground");
			headerBackground.Children.Add(headerFrame);
			mainGrid.Children.Add(headerBackground);

			// Toolbar
			var toolbarGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			Grid.SetRow(toolbarGrid, 1);
			foreach (var width in new[] { 1.6, 14, 68.6, 10, 14, 1.6 })
				toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });

			var backGrid = new Grid();
			Grid.SetColumn(backGrid, 1);
			var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backTap.Tapped += ButtonBack_Tapped;
			backGrid.GestureRecognizers.Add(backTap);
			var backIcon = new SvgCachedImage
			{
				HeightRequest = 19,
				WidthRequest = 19,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0, 2, 8, 0)
			};
			backIcon.SetDynamicResource(SvgCachedImage.SourceProperty, "BackIcon");
			backGrid.Children.Add(backIcon);
			toolbarGrid.Children.Add(backGrid);

			var titleGrid = new Grid();
			Grid.SetColumn(titleGrid, 2);
			Grid.SetColumnSpan(titleGrid, 2);
			LabelRfidsCard = new Label();
			LabelRfidsCard.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
			LabelRfidsCard.Style = StaticResource<Style>("TopLabelStyle");
			titleGrid.Children.Add(LabelRfidsCard);
			toolbarGrid.Children.Add(titleGrid);

			var addGrid = new Grid();
			Grid.SetColumn(addGrid, 4);
			var addTap = new TapGestureRecognizer();
			addTap.Tapped += ButtonCreateRfid_Clicked;
			addGrid.GestureRecognizers.Add(addTap);
			var plusVertical = new BoxView
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 2,
				Margin = new Thickness(0, -0.1, 0, 0),
				HeightRequest = 18
			};
			plusVertical.SetDynamicResource(BackgroundColorProperty, "mainTextColor");
			addGrid.Children.Add(plusVertical);
			var plusHorizontal = new BoxView
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 18,
				HeightRequest = 2
			};
			plusHorizontal.SetDynamicResource(BackgroundColorProperty, "mainTextColor");
			addGrid.Children.Add(plusHorizontal);
			toolbarGrid.Children.Add(addGrid);
			mainGrid.Children.Add(toolbarGrid);

			// Content
			GridActiveButton = new Grid();
			Grid.SetRow(GridActiveButton, 2);
			for (int i = 0; i < 4; i++)
				GridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			RfidGrid = new Grid { IsVisible = true, Padding = new Thickness(5, 15) };
			Grid.SetRowSpan(RfidGrid, 10);
			RfidGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			RfidGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// RFID cards section
			var rfidSection = new Grid();
			Grid.SetRow(rfidSection, 0);
			var rfidScrollView = new ScrollView();
			var rfidContent = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 25 };
			var rfidHeader = new StackLayout { Orientation = StackOrientation.Vertical };

			RfidCards = new Label
			{
				Style = StaticResource<Style>("NormalLabelStyle"),
				FontFamily = StaticResource<string>("FontsRobotMedium"),
				TextColor = StaticResource<Color>("mainTextColor"),
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			rfidHeader.Children.Add(RfidCards);

			StackAAddRfid = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 20,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			var addRfidStack = new StackLayout { Spacing = -1, HorizontalOptions = LayoutOptions.CenterAndExpand };
			var addRfidTap = new TapGestureRecognizer();
			addRfidTap.Tapped += ButtonCreateRfidOnce_Clicked;
			addRfidStack.GestureRecognizers.Add(addRfidTap);
			AddRfid = new Label
			{
				Style = StaticResource<Style>("BoldLabelStyle"),
				FontFamily = StaticResource<string>("FontsRobotBold"),
				TextColor = Color.Green,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			addRfidStack.Children.Add(AddRfid);
			addRfidStack.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Green,
				Opacity = 0.8,
				HeightRequest = 1
			});
			StackAAddRfid.Children.Add(addRfidStack);

			AnimationViewPNC = new AnimationView
			{
				RepeatMode = RepeatMode.Reverse,
				Animation = "INFO.json",
				HeightRequest = 35,
				WidthRequest = 35
			};
			AnimationViewPNC.Clicked += TapRfidInfo;
			StackAAddRfid.Children.Add(AnimationViewPNC);
			rfidHeader.Children.Add(StackAAddRfid);
			rfidContent.Children.Add(rfidHeader);

			RdidImg = new SvgCachedImage
			{
				Opacity = 0.8,
				HeightRequest = 150,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0, 0, 0, 0)
			};
			RdidImg.SetDynamicResource(SvgCachedImage.SourceProperty, "RfidImg");
			rfidContent.Children.Add(RdidImg);

			rfidScroll = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
			rfidContent.Children.Add(rfidScroll);
			rfidScrollView.Content = rfidContent;
			rfidSection.Children.Add(rfidScrollView);
			RfidGrid.Children.Add(rfidSection);

			// Plug and charge section
			var pncSection = new Grid();
			Grid.SetRow(pncSection, 1);
			var pncScrollView = new ScrollView();
			var pncContent = new StackLayout { Orientation = StackOrientation.Vertical };

			SplitRow = new BoxView
			{
				HorizontalOptions = LayoutOptions.Fill,
				IsVisible = true,
				VerticalOptions = LayoutOptions.Center,
				Opacity = 0.1,
				HeightRequest = 1
			};
			Grid.SetRow(SplitRow, 0);
			SplitRow.SetDynamicResource(BackgroundColorProperty, "mainTextColor");
			pncContent.Children.Add(SplitRow);

			PncLabel = new Label
			{
				Style = StaticResource<Style>("NormalLabelStyle"),
				Margin = new Thickness(0, 7, 0, 0),
				FontFamily = StaticResource<string>("FontsRobotMedium"),
				TextColor = StaticResource<Color>("mainTextColor"),
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			pncContent.Children.Add(PncLabel);

			PncLabelCCS2 = new Label
			{
				Style = StaticResource<Style>("NormalLabelStyle"),
				Margin = new Thickness(0, -3, 0, 0),
				FontFamily = StaticResource<string>("FontsRobotMedium"),
				FontSize = 14,
				TextColor = StaticResource<Color>("mainTextColor"),
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Opacity = 0.8,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			pncContent.Children.Add(PncLabelCCS2);

			StackAAddPnc = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 20,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			var plugStack = new StackLayout { Spacing = -1, HorizontalOptions = LayoutOptions.CenterAndExpand };
			var plugTap = new TapGestureRecognizer();
			plugTap.Tapped += Plug_Tapped;
			plugStack.GestureRecognizers.Add(plugTap);
			PlugnChargelabel = new Label
			{
				Style = StaticResource<Style>("NormalLabelStyle"),
				FontFamily = StaticResource<string>("FontsRobotBold"),
				TextColor = Color.Green,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};
			plugStack.Children.Add(PlugnChargelabel);
			plugStack.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Green,
				Opacity = 0.8,
				HeightRequest = 1
			});
			StackAAddPnc.Children.Add(plugStack);

			var pncInfoAnimation = new AnimationView
			{
				Animation = "INFO.json",
				RepeatMode = RepeatMode.Reverse,
				HeightRequest = 35,
				WidthRequest = 35
			};
			pncInfoAnimation.Clicked += TapPNCInfo;
			StackAAddPnc.Children.Add(pncInfoAnimation);
			pncContent.Children.Add(StackAAddPnc);

			PNCImage = new SvgCachedImage
			{
				Opacity = 0.8,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				Margin = new Thickness(0),
				HeightRequest = 180
			};
			PNCImage.SetDynamicResource(SvgCachedImage.SourceProperty, "PNCImage");
			pncContent.Children.Add(PNCImage);

			pncScroll = new StackLayout { Orientation = StackOrientation.Vertical };
			pncContent.Children.Add(pncScroll);
			pncScrollView.Content = pncContent;
			pncSection.Children.Add(pncScrollView);
			RfidGrid.Children.Add(pncSection);
			GridActiveButton.Children.Add(RfidGrid);

			// Active sessions button
			ActiveSessionLayout = new AbsoluteLayout
			{
				Opacity = 0.9,
				IsVisible = false,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(ActiveSessionLayout, 1);

			var sessionsStack = new StackLayout { Margin = new Thickness(0) };
			AbsoluteLayout.SetLayoutBounds(sessionsStack, new Rectangle(0, 0.75, -1, -1));
			AbsoluteLayout.SetLayoutFlags(sessionsStack, AbsoluteLayoutFlags.PositionProportional);
			var sessionsTap = new TapGestureRecognizer();
			sessionsTap.Tapped += ActiveSessionClicked;
			sessionsStack.GestureRecognizers.Add(sessionsTap);

			var sessionsIconGrid = new Grid();
			sessionsIconGrid.Children.Add(new SvgCachedImage
			{
				HeightRequest = 45,
				WidthRequest = 45,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.Menu.SessionsB.svg")
			});
			var sessionsCard = new Xamarin.Forms.PancakeView.PancakeView
			{
				HeightRequest = 34,
				Padding = new Thickness(11),
				Shadow = new DropShadow { Color = Color.Black, Offset = new Point(0, 2), Opacity = 0.3f, BlurRadius = 1f },
				CornerRadius = new CornerRadius(30, 0, 30, 0),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = sessionsIconGrid
			};
			sessionsStack.Children.Add(sessionsCard);
			ActiveSessionLayout.Children.Add(sessionsStack);

			ActiveSessionsButtonBadge2 = new BadgeView.Shared.BadgeView
			{
				Text = "1",
				BadgeColor = Color.FromHex("#00A2D3"),
				Margin = new Thickness(0, 0, 0, 40),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = true
			};
			AbsoluteLayout.SetLayoutBounds(ActiveSessionsButtonBadge2, new Rectangle(0, 0.75, -1, -1));
			AbsoluteLayout.SetLayoutFlags(ActiveSessionsButtonBadge2, AbsoluteLayoutFlags.PositionProportional);
			ActiveSessionLayout.Children.Add(ActiveSessionsButtonBadge2);
			GridActiveButton.Children.Add(ActiveSessionLayout);
			mainGrid.Children.Add(GridActiveButton);

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			RegisterElementName(nameScope, "This", this);
			RegisterElementName(nameScope, "LabelRfidsCard", LabelRfidsCard);
			RegisterElementName(nameScope, "GridActiveButton", GridActiveButton);
			RegisterElementName(nameScope, "RfidGrid", RfidGrid);
			RegisterElementName(nameScope, "RfidCards", RfidCards);
			RegisterElementName(nameScope, "StackAAddRfid", StackAAddRfid);
			RegisterElementName(nameScope, "AddRfid", AddRfid);
			RegisterElementName(nameScope, "AnimationViewPNC", AnimationViewPNC);
			RegisterElementName(nameScope, "RdidImg", RdidImg);
			RegisterElementName(nameScope, "rfidScroll", rfidScroll);
			RegisterElementName(nameScope, "SplitRow", SplitRow);
			RegisterElementName(nameScope, "PncLabel", PncLabel);
			RegisterElementName(nameScope, "PncLabelCCS2", PncLabelCCS2);
			RegisterElementName(nameScope, "StackAAddPnc", StackAAddPnc);
			RegisterElementName(nameScope, "PlugnChargelabel", PlugnChargelabel);
			RegisterElementName(nameScope, "PNCImage", PNCImage);
			RegisterElementName(nameScope, "pncScroll", pncScroll);
			RegisterElementName(nameScope, "ActiveSessionLayout", ActiveSessionLayout);
			RegisterElementName(nameScope, "ActiveSessionsButtonBadge2", ActiveSessionsButtonBadge2);

			Content = mainGrid;
		}
	}
}
