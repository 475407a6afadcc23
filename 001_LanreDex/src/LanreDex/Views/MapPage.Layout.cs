/*
 * Builds the map page's control tree in code and wires its event handlers.
 */
using System;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace LanreDex.Views
{
	public partial class MapPage : Xamarin.Forms.ContentCommonPage
	{
		/// <summary>
		/// Named controls go into the page's name scope, then into the page's members.
		/// </summary>
		private void InitializeComponent()
		{
			Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

			var darkText = Color.FromRgb(65, 73, 87);
			var lightText = Color.FromRgb(143, 142, 147);
			var badgeColor = Color.FromRgb(0, 162, 211);

			void Register(string name, object target)
			{
				nameScope.RegisterName(name, target);
				if (target is Element element && element.StyleId == null)
					element.StyleId = name;
			}

			GridLength Star(double value) => new GridLength(value, GridUnitType.Star);

			T PlatformValue<T>(T android, T ios) =>
				Device.RuntimePlatform == Device.Android ? android :
				Device.RuntimePlatform == Device.iOS ? ios : default(T);

			void AddTap(View view, EventHandler handler)
			{
				var tap = new TapGestureRecognizer();
				tap.Tapped += handler;
				view.GestureRecognizers.Add(tap);
			}

			ImageSource SvgSource(string resource) =>
				(ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(resource);

			SvgCachedImage CreateSvgIcon(double size, string resource) => new SvgCachedImage
			{
				HeightRequest = size,
				WidthRequest = size,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				Source = SvgSource(resource)
			};

			Frame CreateIconFrame(LayoutOptions verticalOptions) => new Frame
			{
				CornerRadius = 10f,
				Opacity = 0.85,
				BackgroundColor = Color.White,
				HasShadow = true,
				BorderColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = verticalOptions
			};

			Image CreateCircleIcon(int column, string source, EventHandler tapped)
			{
				var image = new Image
				{
					HeightRequest = 62,
					WidthRequest = 62,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Aspect = Aspect.AspectFit,
					Source = source
				};
				Grid.SetColumn(image, column);
				AddTap(image, tapped);
				return image;
			}

			Xamarin.Forms.PancakeView.DropShadow CreateShadow()
			{
				var shadow = new Xamarin.Forms.PancakeView.ShadowMarkupExtension
				{
					Offset = new Point(0, 2),
					Opacity = 0.3f,
					BlurRadius = 1f
				};
				shadow.SetValue(Xamarin.Forms.PancakeView.ShadowMarkupExtension.ColorProperty, Color.Black);
				return ((Xamarin.Forms.Xaml.IMarkupExtension<Xamarin.Forms.PancakeView.DropShadow>)shadow).ProvideValue(null);
			}

			Xamarin.Forms.PancakeView.PancakeView CreatePanel(CornerRadius cornerRadius, View content)
			{
				var panel = new Xamarin.Forms.PancakeView.PancakeView
				{
					HeightRequest = 34,
					Padding = new Thickness(11),
					BackgroundColor = Color.White,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				panel.SetValue(Xamarin.Forms.PancakeView.PancakeView.ShadowProperty, CreateShadow());
				panel.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, cornerRadius);
				panel.Content = content;
				return panel;
			}

			StackLayout CreateSessionsStack()
			{
				var iconGrid = new Grid();
				iconGrid.Children.Add(CreateSvgIcon(44, "resource://LanreDex.Assets.Menu.SessionsB.svg"));
				var stack = new StackLayout { Margin = new Thickness(0) };
				AbsoluteLayout.SetLayoutBounds(stack, new Rectangle(0, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.PositionProportional);
				AddTap(stack, Help_ActiveSessions);
				stack.Children.Add(CreatePanel(new CornerRadius(30, 0, 30, 0), iconGrid));
				return stack;
			}

			BadgeView.Shared.BadgeView CreateSessionsBadge()
			{
				var badge = new BadgeView.Shared.BadgeView();
				AbsoluteLayout.SetLayoutBounds(badge, new Rectangle(0, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags(badge, AbsoluteLayoutFlags.PositionProportional);
				badge.Text = "1";
				badge.BadgeColor = badgeColor;
				badge.Margin = new Thickness(0, 0, 0, 40);
				badge.VerticalOptions = LayoutOptions.Center;
				badge.HorizontalOptions = LayoutOptions.Center;
				badge.IsVisible = true;
				return badge;
			}

			// Root layout
			var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)Xamarin.Forms.Application.Current.Resources["GridSize"] });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = Star(7.5) });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = Star(92.5) });

			var gridActiveButton = new Grid();
			Grid.SetRow(gridActiveButton, 2);
			for (int row = 0; row < 4; row++)
				gridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var loader = new ActivityIndicator
			{
				Color = Color.SteelBlue,
				IsRunning = false,
				IsVisible = false,
				IsEnabled = true,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 40,
				WidthRequest = 40
			};
			Grid.SetColumnSpan(loader, 10);
			gridActiveButton.Children.Add(loader);

			// Map area
			var mapGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumnSpan(mapGrid, 10);
			Grid.SetRowSpan(mapGrid, 10);
			var row7 = new RowDefinition { Height = GridLength.Star };
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = Star(0.2) });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = Star(0.5) });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = Star(2) });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mapGrid.RowDefinitions.Add(row7);
			mapGrid.RowDefinitions.Add(new RowDefinition { Height = Star(0.3) });
			mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(0.9) });

			var mapStations = new Xamarin.Forms.GoogleMaps.Map();
			mapStations.PinClicked += MapStations_PinClicked;
			Grid.SetRowSpan(mapStations, 10);
			Grid.SetColumnSpan(mapStations, 4);
			mapStations.MapClicked += MapStations_MapClicked;
			mapStations.MapLongClicked += LongMapStations_PinClicked;
			mapGrid.Children.Add(mapStations);

			var noFoundStations = new Grid { IsVisible = false, BackgroundColor = Color.Red };
			Grid.SetColumnSpan(noFoundStations, 4);
			Grid.SetRowSpan(noFoundStations, 6);
			mapGrid.Children.Add(noFoundStations);

			// Round icons at the bottom
			var gridCircleList = new Grid
			{
				Margin = new Thickness(-15, 0, 0, 20),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(gridCircleList, 8);
			Grid.SetRowSpan(gridCircleList, 2);
			Grid.SetColumnSpan(gridCircleList, 3);
			gridCircleList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			gridCircleList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			gridCircleList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			gridCircleList.Children.Add(CreateCircleIcon(2, "ChargeInCircle", List_Clicked));
			var starIcon = CreateCircleIcon(1, "StarInCircle", FavoriteIcon_Clicked);
			gridCircleList.Children.Add(starIcon);
			gridCircleList.Children.Add(CreateCircleIcon(0, "Menu", MenuIcon_Clicked));
			mapGrid.Children.Add(gridCircleList);

			// Account panel
			var gridCircleInfo = new Grid { Padding = new Thickness(0, 0, 6, 0) };
			Grid.SetRow(gridCircleInfo, 1);
			Grid.SetRowSpan(gridCircleInfo, 1);
			Grid.SetColumn(gridCircleInfo, 0);
			Grid.SetColumnSpan(gridCircleInfo, 2);
			AddTap(gridCircleInfo, Account_Clicked);

			var accountStack = new StackLayout { Margin = new Thickness(0, 7, 0, 23) };
			var accountLabels = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(0, 0, 0, 5),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical
			};
			var labelAcc = new Label
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(-5, -3, 0, 0),
				FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
				TextColor = darkText,
				Opacity = 0.75
			};
			accountLabels.Children.Add(labelAcc);
			var labelAccount = new Label
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(-5, 3, 0, 0),
				FontFamily = "Roboto-Bold.ttf#Roboto-Bold",
				TextColor = darkText
			};
			accountLabels.Children.Add(labelAccount);
			accountStack.Children.Add(CreatePanel(new CornerRadius(0, 30, 0, 30), accountLabels));
			gridCircleInfo.Children.Add(accountStack);
			mapGrid.Children.Add(gridCircleInfo);

			// Help icon
			var gridCircleInfo2 = new Grid { Padding = new Thickness(0, 0, 6, 0) };
			Grid.SetRow(gridCircleInfo2, 1);
			Grid.SetRowSpan(gridCircleInfo2, 1);
			Grid.SetColumn(gridCircleInfo2, 3);
			var helpStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Orientation = StackOrientation.Vertical
			};
			AddTap(helpStack, Help_Clicked);
			helpStack.Children.Add(new Image
			{
				Margin = new Thickness(0, 5, 0, 10),
				WidthRequest = 62,
				Aspect = Aspect.AspectFill,
				Source = "circularInfo"
			});
			gridCircleInfo2.Children.Add(helpStack);
			mapGrid.Children.Add(gridCircleInfo2);

			// Square icons at the bottom
			var gridFrameList = new Grid
			{
				Margin = new Thickness(15, 0, 35, 15),
				IsVisible = false,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(gridFrameList, 8);
			Grid.SetRowSpan(gridFrameList, 2);
			Grid.SetColumn(gridFrameList, 0);
			Grid.SetColumnSpan(gridFrameList, 4);
			gridFrameList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			gridFrameList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			gridFrameList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var gridList = new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
			Grid.SetColumn(gridList, 2);
			AddTap(gridList, List_Clicked);
			var frameList = CreateIconFrame(LayoutOptions.End);
			gridList.Children.Add(frameList);
			gridList.Children.Add(CreateSvgIcon(22, "resource://LanreDex.Assets.chargerSVG.svg"));
			gridFrameList.Children.Add(gridList);

			var gridStar = new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
			Grid.SetColumn(gridStar, 1);
			AddTap(gridStar, FavoriteIcon_Clicked);
			gridStar.Children.Add(CreateIconFrame(LayoutOptions.End));
			gridStar.Children.Add(CreateSvgIcon(22, "resource://LanreDex.Assets.starFill.svg"));
			gridFrameList.Children.Add(gridStar);

			var gridMenu = new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
			Grid.SetColumn(gridMenu, 0);
			AddTap(gridMenu, MenuIcon_Clicked);
			gridMenu.Children.Add(CreateIconFrame(LayoutOptions.End));
			gridMenu.Children.Add(CreateSvgIcon(18, "resource://LanreDex.Assets.Bar.menuB.svg"));
			gridFrameList.Children.Add(gridMenu);
			mapGrid.Children.Add(gridFrameList);

			// Account panel for Android
			var infoFrame = new Grid { IsVisible = false, Margin = new Thickness(0, 0, 0, 0) };
			Grid.SetRow(infoFrame, 0);
			Grid.SetRowSpan(infoFrame, 3);
			Grid.SetColumnSpan(infoFrame, 2);
			infoFrame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			infoFrame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var accountStackAndroid = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, 10, 0, 0)
			};
			Grid.SetRow(accountStackAndroid, 0);
			AddTap(accountStackAndroid, Account_Clicked);
			var accountLabelsAndroid = new StackLayout
			{
				Spacing = -3,
				Margin = new Thickness(0, 0, 0, -5),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical
			};
			var labelAccAndroid = new Label
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, -3, 0, 0),
				FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
				TextColor = darkText,
				Opacity = 0.75
			};
			accountLabelsAndroid.Children.Add(labelAccAndroid);
			var labelAccountAndroid = new Label
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 3, 0, 0),
				FontFamily = "Roboto-Bold.ttf#Roboto-Bold",
				TextColor = darkText
			};
			accountLabelsAndroid.Children.Add(labelAccountAndroid);
			accountStackAndroid.Children.Add(CreatePanel(new CornerRadius(0, 30, 0, 30), accountLabelsAndroid));
			infoFrame.Children.Add(accountStackAndroid);
			mapGrid.Children.Add(infoFrame);

			// Help icon for Android
			var helpAndroid = new Grid { IsVisible = false };
			Grid.SetRow(helpAndroid, 2);
			Grid.SetRowSpan(helpAndroid, 2);
			Grid.SetColumn(helpAndroid, 3);
			var helpAndroidGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0, 0, 10, 0)
			};
			AddTap(helpAndroidGrid, Help_Clicked);
			helpAndroidGrid.Children.Add(CreateIconFrame(LayoutOptions.Center));
			helpAndroidGrid.Children.Add(CreateSvgIcon(26, "resource://LanreDex.Assets.mapInfoIcon.svg"));
			helpAndroid.Children.Add(helpAndroidGrid);
			mapGrid.Children.Add(helpAndroid);

			// Active sessions button
			var activeSessionsButton = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(activeSessionsButton, 5);
			Grid.SetColumn(activeSessionsButton, 1);
			Grid.SetColumnSpan(activeSessionsButton, 3);
			AddTap(activeSessionsButton, Help_ActiveSessions);
			activeSessionsButton.Children.Add(CreateIconFrame(LayoutOptions.Center));
			var activeSessionsButtonBadge = new BadgeView.Shared.BadgeView();
			Grid.SetRow(activeSessionsButtonBadge, 3);
			Grid.SetRowSpan(activeSessionsButtonBadge, 4);
			Grid.SetColumn(activeSessionsButtonBadge, 3);
			Grid.SetColumnSpan(activeSessionsButtonBadge, 2);
			activeSessionsButtonBadge.Text = "1";
			activeSessionsButtonBadge.BadgeColor = badgeColor;
			activeSessionsButtonBadge.VerticalOptions = LayoutOptions.Center;
			activeSessionsButtonBadge.HorizontalOptions = LayoutOptions.Start;
			activeSessionsButtonBadge.IsVisible = false;
			activeSessionsButton.Children.Add(activeSessionsButtonBadge);
			activeSessionsButton.Children.Add(CreateSvgIcon(29, "resource://LanreDex.Assets.Menu.SessionsB.svg"));
			mapGrid.Children.Add(activeSessionsButton);

			// Station details
			var nativeStationInfoView = new global::LanreDex.Views.NativeStationInfoView();
			Grid.SetRow(nativeStationInfoView, 4);
			Grid.SetRowSpan(nativeStationInfoView, 6);
			Grid.SetColumnSpan(nativeStationInfoView, 4);
			nativeStationInfoView.VerticalOptions = LayoutOptions.End;
			nativeStationInfoView.HorizontalOptions = LayoutOptions.FillAndExpand;
			nativeStationInfoView.IsVisible = false;
			nativeStationInfoView.SwipeDown += OnSwipedDownNativeStation;
			nativeStationInfoView.Tapped += NativeStationInfoView_Tapped;
			mapGrid.Children.Add(nativeStationInfoView);

			var otherStationInfoView = new global::LanreDex.Views.OtherStationInfoView();
			Grid.SetRow(otherStationInfoView, 6);
			Grid.SetRowSpan(otherStationInfoView, 4);
			Grid.SetColumnSpan(otherStationInfoView, 4);
			otherStationInfoView.VerticalOptions = LayoutOptions.EndAndExpand;
			otherStationInfoView.HorizontalOptions = LayoutOptions.FillAndExpand;
			otherStationInfoView.IsVisible = false;
			mapGrid.Children.Add(otherStationInfoView);

			gridActiveButton.Children.Add(mapGrid);

			// Search results
			var searchScroll = new Grid { RowSpacing = 0, ColumnSpacing = 0, IsVisible = false };
			Grid.SetRowSpan(searchScroll, 10);
			Grid.SetColumnSpan(searchScroll, 10);
			searchScroll.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			AddTap(searchScroll, TapGestureRecognizer_Tapped);
			var listViewActiveSessions = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(5)
			};
			searchScroll.Children.Add(new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				Content = listViewActiveSessions
			});
			gridActiveButton.Children.Add(searchScroll);

			// Active sessions shortcut
			var gridCircleActiveSessions = new AbsoluteLayout
			{
				IsVisible = false,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(gridCircleActiveSessions, 1);
			Grid.SetColumnSpan(gridCircleActiveSessions, 10);
			gridCircleActiveSessions.Children.Add(CreateSessionsStack());
			var activeSessionsButtonBadge2 = CreateSessionsBadge();
			gridCircleActiveSessions.Children.Add(activeSessionsButtonBadge2);
			gridActiveButton.Children.Add(gridCircleActiveSessions);

			var gridCircleActiveSessionsAndroid = new AbsoluteLayout
			{
				IsVisible = false,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(gridCircleActiveSessionsAndroid, 2);
			Grid.SetColumnSpan(gridCircleActiveSessionsAndroid, 10);
			gridCircleActiveSessionsAndroid.Children.Add(CreateSessionsStack());
			var activeSessionsButtonBadgeAndroid = CreateSessionsBadge();
			gridCircleActiveSessionsAndroid.Children.Add(activeSessionsButtonBadgeAndroid);
			gridActiveButton.Children.Add(gridCircleActiveSessionsAndroid);

			rootGrid.Children.Add(gridActiveButton);

			// Top bar background
			var barGrid = new Grid { Margin = new Thickness(-5, -5, -5, 0) };
			Grid.SetRowSpan(barGrid, 2);
			var barButton = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsEnabled = false,
				IsVisible = false
			};
			barButton.SetDynamicResource(Button.BorderColorProperty, "personalButtonBackground");
			barButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
			barGrid.Children.Add(barButton);

			var barFrame = new global::LanreDex.Helpers.MaterialFrame();
			barFrame.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
			barFrame.HasShadow = false;
			barFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
			barFrame.VerticalOptions = LayoutOptions.FillAndExpand;
			barFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
			barFrame.IsVisible = PlatformValue(true, true);
			barFrame.Elevation = PlatformValue(12d, 2d);
			barGrid.Children.Add(barFrame);
			rootGrid.Children.Add(barGrid);

			// Top bar
			var topBar = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			Grid.SetRow(topBar, 1);
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(1.6) });
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(14) });
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(64.6) });
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(14) });
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(14) });
			topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(1.6) });

			var backGrid = new Grid();
			Grid.SetColumn(backGrid, 1);
			var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backTap.Tapped += ButtonBack_Tapped;
			backGrid.GestureRecognizers.Add(backTap);
			var menuIcon = new SvgCachedImage
			{
				WidthRequest = 18,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit
			};
			menuIcon.SetDynamicResource(FFImageLoading.Forms.CachedImage.SourceProperty, "MenuIcon");
			backGrid.Children.Add(menuIcon);
			topBar.Children.Add(backGrid);

			var searchBackground = new Grid { Margin = new Thickness(5, 4, 5, 4) };
			Grid.SetColumn(searchBackground, 2);
			Grid.SetColumnSpan(searchBackground, 2);
			searchBackground.Children.Add(new Frame
			{
				CornerRadius = 10f,
				BorderColor = Color.Transparent,
				BackgroundColor = PlatformValue(Color.White, Color.Transparent),
				IsVisible = PlatformValue(true, false)
			});
			topBar.Children.Add(searchBackground);

			var searchFuel = new SearchBar
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(searchFuel, 2);
			Grid.SetColumnSpan(searchFuel, 2);
			searchFuel.TextChanged += SearchFuel_TextChanged;
			searchFuel.Focused += SearchFuel_Focused;
			searchFuel.FontFamily = "Roboto-Light.ttf#Roboto-Light";
			searchFuel.PlaceholderColor = PlatformValue(darkText, lightText);
			searchFuel.TextColor = PlatformValue(darkText, lightText);
			topBar.Children.Add(searchFuel);

			var openStationsFilter = new Grid();
			Grid.SetColumn(openStationsFilter, 4);
			AddTap(openStationsFilter, OpenStationsFilter_Clicked);
			var controlsIcon = new SvgCachedImage
			{
				HeightRequest = 21,
				WidthRequest = 24,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit
			};
			controlsIcon.SetDynamicResource(FFImageLoading.Forms.CachedImage.SourceProperty, "ControlsIcon");
			openStationsFilter.Children.Add(controlsIcon);
			topBar.Children.Add(openStationsFilter);

			rootGrid.Children.Add(topBar);

			Register("This", this);
			Register("GridActiveButton", gridActiveButton);
			Register("Loader", loader);
			Register("Row7", row7);
			Register("MapStations", mapStations);
			Register("NoFoundStations", noFoundStations);
			Register("GridCircleList", gridCircleList);
			Register("StarIcon", starIcon);
			Register("GridCircleInfo", gridCircleInfo);
			Register("AccountStack", accountStack);
			Register("LabelAcc", labelAcc);
			Register("LabelAccount", labelAccount);
			Register("GridCircleInfo2", gridCircleInfo2);
			Register("GridFrameList", gridFrameList);
			Register("FrameList", frameList);
			Register("GridStar", gridStar);
			Register("InfoFrame", infoFrame);
			Register("AccountStackAndroid", accountStackAndroid);
			Register("LabelAccAndroid", labelAccAndroid);
			Register("LabelAccountAndroid", labelAccountAndroid);
			Register("HelpAndroid", helpAndroid);
			Register("ActiveSessionsButton", activeSessionsButton);
			Register("ActiveSessionsButtonBadge", activeSessionsButtonBadge);
			Register("NativeStationInfoView", nativeStationInfoView);
			Register("OtherStationInfoView", otherStationInfoView);
			Register("SearchScroll", searchScroll);
			Register("ListViewActiveSessions", listViewActiveSessions);
			Register("GridCircleActiveSessions", gridCircleActiveSessions);
			Register("ActiveSessionsButtonBadge2", activeSessionsButtonBadge2);
			Register("GridCircleActiveSessionsAndroid", gridCircleActiveSessionsAndroid);
			Register("ActiveSessionsButtonBadgeAndroid", activeSessionsButtonBadgeAndroid);
			Register("SearchFuel", searchFuel);
			Register("OpenStationsFilter", openStationsFilter);

			This = this;
			GridActiveButton = gridActiveButton;
			Loader = loader;
			Row7 = row7;
			MapStations = mapStations;
			NoFoundStations = noFoundStations;
			GridCircleList = gridCircleList;
			StarIcon = starIcon;
			GridCircleInfo = gridCircleInfo;
			AccountStack = accountStack;
			LabelAcc = labelAcc;
			LabelAccount = labelAccount;
			GridCircleInfo2 = gridCircleInfo2;
			GridFrameList = gridFrameList;
			FrameList = frameList;
			GridStar = gridStar;
			InfoFrame = infoFrame;
			AccountStackAndroid = accountStackAndroid;
			LabelAccAndroid = labelAccAndroid;
			LabelAccountAndroid = labelAccountAndroid;
			HelpAndroid = helpAndroid;
			ActiveSessionsButton = activeSessionsButton;
			ActiveSessionsButtonBadge = activeSessionsButtonBadge;
			this.NativeStationInfoView = nativeStationInfoView;
			this.OtherStationInfoView = otherStationInfoView;
			SearchScroll = searchScroll;
			ListViewActiveSessions = listViewActiveSessions;
			GridCircleActiveSessions = gridCircleActiveSessions;
			ActiveSessionsButtonBadge2 = activeSessionsButtonBadge2;
			GridCircleActiveSessionsAndroid = gridCircleActiveSessionsAndroid;
			ActiveSessionsButtonBadgeAndroid = activeSessionsButtonBadgeAndroid;
			SearchFuel = searchFuel;
			OpenStationsFilter = openStationsFilter;

			NavigationPage.SetHasNavigationBar(this, false);
			Content = rootGrid;
		}
	}
}
