/*
 * Builds a station card entirely in code and wires its taps to shared station and favourites
 * state. The card shows the name, address, availability, distance and time, plus a quick-start
 * row, a route button, a favourite star and a hidden repeat-session panel. The selected station
 * comes from Data.SelectStationSingletone, and the favourites list comes from
 * FavoriteStationsSingletone. Tapping the star toggles the station in that list, broadcasts an
 * update and redraws the star and labels. The route button opens Google Maps directions to the
 * station's coordinates. ExpandSessionButton opens or collapses the repeat panel through the
 * hand-written layout animation.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Plugin.Geolocator;
using Sharpnado.Shades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Helpers.Messanger;
using LanreDex.Models;
using LanreDex.Views.Register;
using LanreDex.Views.SettingsView;
using LanreDex.Views.StartSession;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WidgetStation : ContentView
    {
        /// <summary>
        /// Set to the instance itself at the start of InitializeComponent; ExpandSessionButton
        /// reads the repeat panel through it.
        /// </summary>
        private WidgetStation This;
        private Grid MainGrid;
        private RowDefinition Row2;
        private RowDefinition Row3;
        private Shadows ShadowMain;
        private Shade Sh1;
        private Shade Sh2;
        private Frame BackgroundGrid;
        private MaterialFrame BackgroundGridFrame;
        private Grid InfoGrid;
        private RowDefinition InfoRow0;
        private RowDefinition InfoRow1;
        private RowDefinition InfoRow2;
        private RowDefinition InfoRow3;
        private RowDefinition InfoRow4;
        private RowDefinition InfoRow5;
        private ColumnDefinition InfoColumn0;
        private ColumnDefinition InfoColumn1;
        private ColumnDefinition InfoColumn2;
        private ColumnDefinition InfoColumn3;
        private ColumnDefinition InfoColumn4;
        private ColumnDefinition InfoColumn5;
        private Label StationName;
        private Label AddressName;
        private Label ActivityLabel;
        private Label DistanceText;
        private StackLayout CircleGrid;
        private Grid QuickStart;
        private Label QuickStartLabel;
        private Grid RouteButton;
        private Helpers.RouteButton ButtonRoute;
        private Label TimeText;
        private Grid FavoriteIconGrid;
        private SvgCachedImage favoriteIcon;
        private Grid repeatSessionButton;
        private Shadows ShadowRepeatButton;
        private Shade Sh3;
        private Shade Sh4;
        private Frame BackgroundFrameButton;
        private MaterialFrame BackgroundGridFrameButton;
        private Label LabelRepeatSessin;
        private Label LabelTypePort;

        /// <summary>
        /// InitializeComponent must run first because it creates every field that the following
        /// lines dereference. Without it, each assignment below would throw a
        /// NullReferenceException.
        /// </summary>
        public WidgetStation()
        {

            InitializeComponent();
            // Overrides the 220 given in InitializeComponent, so the card body ends up 200 units
            // tall. Row3 stays 0, keeping the fourth main row collapsed.
            Row2.Height = 200;
            Row3.Height = 0;
            // This is a chained assignment. The shadow's CornerRadius becomes 2, and that same
            // value 2 is then assigned to Elevation.
            BackgroundGridFrameButton.Elevation = ShadowRepeatButton.CornerRadius = 2;
            BackgroundGridFrameButton.HasShadow = BackgroundGrid.HasShadow = BackgroundGridFrame.HasShadow = false;
            BackgroundGridFrame.HasShadow = false;
        }

        /// <summary>
        /// Builds the whole visual tree by hand. The main grid has two equal star columns and rows
        /// of 10, 25, Row2 and Row3. The shadow and background span rows 1 to 3, and the info grid
        /// spans rows 1 to 2. Children added later draw on top, so the order is card, info grid,
        /// route button, favourite star, then repeat panel. The name, address, distance and time
        /// labels bind to Name, FullAddressShort, DistanceStr and Time on the BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            var bodyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            bodyTap.Tapped += Body_Tapped;
            GestureRecognizers.Add(bodyTap);

            MainGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                Padding = new Thickness(5, 0),
                VerticalOptions = LayoutOptions.Fill
            };
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            Row2 = new RowDefinition { Height = 220 };
            MainGrid.RowDefinitions.Add(Row2);
            Row3 = new RowDefinition { Height = 0 };
            MainGrid.RowDefinitions.Add(Row3);

            Sh1 = new Shade { BlurRadius = 10, Opacity = 0.1, Offset = new Point(0, -0.5), Color = Color.Black };
            Sh2 = new Shade { BlurRadius = 10, Opacity = 0.1, Offset = new Point(0, 0.5), Color = Color.Black };
            ShadowMain = new Shadows
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Shades = new[] { Sh1, Sh2 }
            };
            Grid.SetRow(ShadowMain, 1);
            Grid.SetRowSpan(ShadowMain, 3);
            Grid.SetColumnSpan(ShadowMain, 2);

            BackgroundGrid = new Frame
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10
            };
            BackgroundGrid.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
            BackgroundGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            Grid.SetRow(BackgroundGrid, 1);
            Grid.SetRowSpan(BackgroundGrid, 3);
            Grid.SetColumnSpan(BackgroundGrid, 2);

            BackgroundGridFrame = new MaterialFrame
            {
                ClassId = "ShadowDown",
                Elevation = 2,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(-20),
                CornerRadius = 7,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsEnabled = false
            };
            BackgroundGridFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            BackgroundGrid.Content = BackgroundGridFrame;
            ShadowMain.Content = BackgroundGrid;
            MainGrid.Children.Add(ShadowMain);

            InfoGrid = new Grid
            {
                Padding = new Thickness(7),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(InfoGrid, 1);
            Grid.SetRowSpan(InfoGrid, 2);
            Grid.SetColumnSpan(InfoGrid, 2);
            InfoRow0 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow0);
            InfoRow1 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow1);
            InfoRow2 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow2);
            InfoRow3 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow3);
            InfoRow4 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow4);
            InfoRow5 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow5);
            InfoColumn0 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn0);
            InfoColumn1 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn1);
            InfoColumn2 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn2);
            InfoColumn3 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn3);
            InfoColumn4 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn4);
            InfoColumn5 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn5);

            StationName = new Label
            {
                Opacity = 0.75,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0.5, 0, 1),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(StationName, 1);
            Grid.SetColumn(StationName, 0);
            Grid.SetColumnSpan(StationName, 5);
            StationName.SetBinding(Label.TextProperty, "Name");
            StationName.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            InfoGrid.Children.Add(StationName);

            AddressName = new Label
            {
                Opacity = 0.75,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(0, 1, 0, 0),
                Style = (Style)Application.Current.Resources["NormalLabelStyle"]
            };
            Grid.SetRow(AddressName, 2);
            Grid.SetColumn(AddressName, 0);
            Grid.SetColumnSpan(AddressName, 5);
            AddressName.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            AddressName.SetBinding(Label.TextProperty, "FullAddressShort");
            InfoGrid.Children.Add(AddressName);

            ActivityLabel = new Label
            {
                Text = "Online",
                Opacity = 1,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(0, 1, 0, 10),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(ActivityLabel, 3);
            Grid.SetColumn(ActivityLabel, 0);
            Grid.SetColumnSpan(ActivityLabel, 6);
            ActivityLabel.SetDynamicResource(Label.TextColorProperty, "darkGreenColor");
            InfoGrid.Children.Add(ActivityLabel);

            var distanceStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(distanceStack, 0);
            Grid.SetColumnSpan(distanceStack, 6);
            Grid.SetRow(distanceStack, 1);
            DistanceText = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 10,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 5, 0)
            };
            DistanceText.SetBinding(Label.TextProperty, "DistanceStr");
            DistanceText.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            distanceStack.Children.Add(DistanceText);
            InfoGrid.Children.Add(distanceStack);

            CircleGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(CircleGrid, 4);
            Grid.SetColumnSpan(CircleGrid, 6);
            InfoGrid.Children.Add(CircleGrid);

            QuickStart = new Grid
            {
                Margin = new Thickness(0, 7, 0, 0)
            };
            Grid.SetRow(QuickStart, 5);
            Grid.SetColumnSpan(QuickStart, 6);
            var quickStartTap = new TapGestureRecognizer();
            quickStartTap.Tapped += QuickStart_Tapped;
            QuickStart.GestureRecognizers.Add(quickStartTap);

            var separator = new BoxView
            {
                Margin = new Thickness(100, 0, 110, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 0.1,
                HeightRequest = 1
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainTextColor");
            QuickStart.Children.Add(separator);

            var quickStartStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0)
            };
            QuickStartLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "⚡ Швидкий старт",
                Opacity = 0.75,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            QuickStartLabel.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            quickStartStack.Children.Add(QuickStartLabel);

            var quickStartArrow = new AnimationView
            {
                Rotation = 180,
                Margin = new Thickness(-10, 0, 0, 0),
                Animation = "yellowarrow.json",
                RepeatMode = RepeatMode.Reverse,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                WidthRequest = 35
            };
            quickStartArrow.Clicked += QuickStart_Tapped;
            quickStartStack.Children.Add(quickStartArrow);
            QuickStart.Children.Add(quickStartStack);
            InfoGrid.Children.Add(QuickStart);
            MainGrid.Children.Add(InfoGrid);

            RouteButton = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(10, 0, 5, 10)
            };
            Grid.SetColumnSpan(RouteButton, 2);
            Grid.SetColumn(RouteButton, 0);
            Grid.SetRowSpan(RouteButton, 2);
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.055, GridUnitType.Star) });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.055, GridUnitType.Star) });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            ButtonRoute = new Helpers.RouteButton
            {
                HeightRequest = 45,
                Margin = new Thickness(0, -5, 0, -5),
                BackgroundColor = (Color)Application.Current.Resources["darkGreenColor"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                TextColor = Color.White,
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 25,
                FontFamily = (string)Application.Current.Resources["FontsRobotMedium"]
            };
            Grid.SetColumn(ButtonRoute, 1);
            ButtonRoute.Clicked += CellGoogleMap_Tapped;
            RouteButton.Children.Add(ButtonRoute);

            TimeText = new Label
            {
                Opacity = 1,
                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 10,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(2, 1, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(TimeText, 2);
            Grid.SetColumn(TimeText, 3);
            TimeText.SetBinding(Label.TextProperty, "Time");
            TimeText.SetDynamicResource(Label.TextColorProperty, "darkGreenColor");
            RouteButton.Children.Add(TimeText);
            MainGrid.Children.Add(RouteButton);

            FavoriteIconGrid = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(FavoriteIconGrid, 1);
            Grid.SetColumn(FavoriteIconGrid, 1);
            Grid.SetRowSpan(FavoriteIconGrid, 2);
            FavoriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            FavoriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.07, GridUnitType.Star) });
            FavoriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.07, GridUnitType.Star) });
            FavoriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.07, GridUnitType.Star) });
            FavoriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
            FavoriteIconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });

            var favoriteFrame = new Frame
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HasShadow = false
            };
            Grid.SetColumn(favoriteFrame, 3);
            Grid.SetRow(favoriteFrame, 0);
            var favoriteFrameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            favoriteFrameTap.Tapped += ButtonAddToFavorite_Tapped;
            favoriteFrame.GestureRecognizers.Add(favoriteFrameTap);

            favoriteIcon = new SvgCachedImage
            {
                HeightRequest = 25,
                WidthRequest = 25,
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(favoriteIcon, 3);
            favoriteIcon.SetDynamicResource(CachedImage.SourceProperty, "StarEmptyIcon");
            var favoriteIconTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            favoriteIconTap.Tapped += ButtonAddToFavorite_Tapped;
            favoriteIcon.GestureRecognizers.Add(favoriteIconTap);
            favoriteFrame.Content = favoriteIcon;
            FavoriteIconGrid.Children.Add(favoriteFrame);
            MainGrid.Children.Add(FavoriteIconGrid);

            repeatSessionButton = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClassId = "repeatSessionButton"
            };
            repeatSessionButton.RowDefinitions.Add(new RowDefinition { Height = 0.1 });

            Sh3 = new Shade { BlurRadius = 10, Opacity = 0.1, Offset = new Point(0, -2), Color = Color.Black };
            Sh4 = new Shade { BlurRadius = 10, Opacity = 0.1, Offset = new Point(0, 2), Color = Color.Black };
            ShadowRepeatButton = new Shadows
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Shades = new[] { Sh3, Sh4 }
            };
            Grid.SetRow(ShadowRepeatButton, 1);

            BackgroundFrameButton = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            };

            BackgroundGridFrameButton = new MaterialFrame
            {
                ClassId = "ShadowUp",
                Elevation = 2,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(-20),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsEnabled = false
            };
            BackgroundGridFrameButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            BackgroundFrameButton.Content = BackgroundGridFrameButton;
            ShadowRepeatButton.Content = BackgroundFrameButton;
            repeatSessionButton.Children.Add(ShadowRepeatButton);

            var repeatButtonArea = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(repeatButtonArea, 1);
            var repeatButtonAreaTap = new TapGestureRecognizer();
            repeatButtonAreaTap.Tapped += StartingLastSession;
            repeatButtonArea.GestureRecognizers.Add(repeatButtonAreaTap);

            var repeatButton = new Button
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = (Color)Application.Current.Resources["darkGreenColor"],
                Padding = new Thickness(3),
                CornerRadius = 10,
                IsEnabled = true,
                BackgroundColor = (Color)Application.Current.Resources["darkGreenColor"]
            };
            repeatButtonArea.Children.Add(repeatButton);
            repeatSessionButton.Children.Add(repeatButtonArea);

            var repeatContent = new Grid
            {
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(4)
            };
            Grid.SetRow(repeatContent, 1);
            var repeatContentTap = new TapGestureRecognizer();
            repeatContentTap.Tapped += StartingLastSession;
            repeatContent.GestureRecognizers.Add(repeatContentTap);
            repeatContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            repeatContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

            var repeatIconGrid = new Grid();
            Grid.SetColumn(repeatIconGrid, 0);
            Grid.SetRow(repeatIconGrid, 0);
            Grid.SetRowSpan(repeatIconGrid, 2);
            var repeatIcon = new SvgCachedImage
            {
                HeightRequest = 22,
                WidthRequest = 22,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(-30, 0, 0, 0),
                Source = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.arrow-rotate-right-solid.svg")
            };
            repeatIconGrid.Children.Add(repeatIcon);
            repeatContent.Children.Add(repeatIconGrid);

            LabelRepeatSessin = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 20, 0),
                VerticalOptions = LayoutOptions.Center,
                Text = "Повторить сессию",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };
            Grid.SetColumn(LabelRepeatSessin, 1);
            Grid.SetRow(LabelRepeatSessin, 0);
            repeatContent.Children.Add(LabelRepeatSessin);

            LabelTypePort = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 20, 2),
                VerticalOptions = LayoutOptions.Center,
                Text = "CHAdeMO",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(LabelTypePort, 1);
            Grid.SetRow(LabelTypePort, 1);
            repeatContent.Children.Add(LabelTypePort);
            repeatSessionButton.Children.Add(repeatContent);
            MainGrid.Children.Add(repeatSessionButton);

            Content = MainGrid;
        }

        /// <summary>
        /// Copies the selected station straight into the labels. A PointStatus above 0 shows the
        /// "Toavailable" resource, and 0 or below shows "Busy". No null check is made, so a missing
        /// station throws here. The only caller shown, LoadIconFavoriteStation, catches and
        /// discards that exception.
        /// </summary>
        private void LoadPoints()
        {
            StationName.Text = Data.SelectStationSingletone.Instance.stations.Name;
            AddressName.Text = Data.SelectStationSingletone.Instance.stations.FullAddressShort;
            ActivityLabel.Text = (Data.SelectStationSingletone.Instance.stations.PointStatus > 0) ? localizationResource.GetString("Toavailable") : localizationResource.GetString("Busy");
            
            StationName.Text = Data.SelectStationSingletone.Instance.stations.Name;
            DistanceText.Text =  Data.SelectStationSingletone.Instance.stations.DistanceStr;

        }
        /// <summary>
        /// Toggles the repeat panel. A visible panel is animated toward the empty rectangle at
        /// (0,0), and the animation's completion then hides it. A hidden panel is made visible by
        /// LayoutAnimationCustom and grows toward (100,100,100,150). The returned task is not
        /// awaited, so this method returns before the animation ends.
        /// </summary>
        public void ExpandSessionButton()
        {
            if(This.repeatSessionButton.IsVisible==true)
            {
                 LayoutAnimationCustom(new Rectangle(0, 0, 0, 0), This.repeatSessionButton);
            }
            
            else
            if (This.repeatSessionButton.IsVisible == false)
            {
                 LayoutAnimationCustom(new Rectangle(100, 100, 100, 150), This.repeatSessionButton);
                
            }

        }
        private void ButtonAddToFavorite_Tapped(object sender, EventArgs e)
        {
            // The task is discarded rather than awaited. Any failure is swallowed inside
            // LoadFavoriteStation's own catch.
            LoadFavoriteStation();
        }
        private async Task LoadFavoriteStation()
        {

            // Decides membership by a linear scan comparing StationId values and stops at the
            // first match. When no station is selected, the scan is skipped and isFavorite stays
            // false.
            try
            {
                var isFavorite = false;
                if (Data.SelectStationSingletone.Instance.stations != null)
                {
                    foreach (var station in FavoriteStationsSingletone.Instance.FavoriteStations.StationsData)
                    {
                        isFavorite = station.StationId == Data.SelectStationSingletone.Instance.stations.StationId;
                        if (isFavorite)
                            break;
                    }
                }

                // The stored list is never changed in place. A copy is built, edited, wrapped in a
                // new Favorite and assigned back to the singleton's property as a whole.
                if (!isFavorite)
                {
                    // The stored entries are carried into the rebuilt list as they are, with all
                    // of their fields.
                    var result = new List<StationsData>(FavoriteStationsSingletone.Instance.FavoriteStations.StationsData);
                    result.Add(Data.SelectStationSingletone.Instance.stations);
                    var favorite = new Favorite()
                    {
                        StationsData = result,
                    };
                    FavoriteStationsSingletone.Instance.FavoriteStations = favorite;
                }
                else
                {
                    var result = new List<StationsData>(FavoriteStationsSingletone.Instance.FavoriteStations.StationsData);
                    // RemoveAll drops every entry with this StationId, so duplicate entries for
                    // the same station are cleared in one pass.
                    result.RemoveAll(s => s.StationId == Data.SelectStationSingletone.Instance.stations.StationId);
                    var favorite = new Favorite()
                    {
                        StationsData = result,
                    };
                    FavoriteStationsSingletone.Instance.FavoriteStations = favorite;
                }
                // Broadcasts "UpdateAnnotationStation" with mapFilters as the sender, so
                // subscribers to that message can refresh. The icon is then redrawn with the
                // default fade.
                MessagingCenter.Send<MapFilters>(this.mapFilters, "UpdateAnnotationStation");
                LoadIconFavoriteStation();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Repeats the same StationId scan, storing the result in the isFavorite field. It shows
        /// the star grid only for a favourite, swaps the icon between filled and empty, and finally
        /// refreshes the labels through LoadPoints. Pass false to swap the icon immediately without
        /// the fade.
        /// </summary>
        private void LoadIconFavoriteStation( bool isFadeNecesary =true)
        {
            try
            {
                if (Data.SelectStationSingletone.Instance.stations != null)
                {
                    foreach (var station in FavoriteStationsSingletone.Instance.FavoriteStations.StationsData)
                    {
                        isFavorite = station.StationId == Data.SelectStationSingletone.Instance.stations.StationId;
                        if (isFavorite)
                            break;
                    }
                }
                if (isFavorite)
                {
                    FavoriteIconGrid.IsVisible = true;
                    // Icon sources come from the config dictionary keys StarFillIcon and
                    // StarEmptyIcon when present. A null file makes the dictionary null, so
                    // `?.ContainsKey(...) == true` is false and the embedded star SVG is used
                    // instead.
                    var file = Helpers.FileHelpers.ReadConfig();
                    var dictionary = file != null ? file.Data.Dictionary : null;
                    if (isFadeNecesary)
                    {
                        // Fades out over 80 ms, then swaps the source and fades back in.
                        // ContinueWith runs off the UI thread, so the swap is marshalled back
                        // through BeginInvokeOnMainThread before it touches the view.
                        favoriteIcon.FadeTo(0, length: 80, easing: Easing.CubicInOut).ContinueWith(d =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                favoriteIcon.Source = dictionary?.ContainsKey("StarFillIcon") == true ? (dictionary["StarFillIcon"].ToString()) : "resource://LanreDex.Assets.star-solid.svg";
                                favoriteIcon.FadeTo(1, length: 80, easing: Easing.CubicInOut);
                            });
                        }); ;
                    }
                    else
                    {
                        favoriteIcon.Source = dictionary?.ContainsKey("StarFillIcon") == true ? (dictionary["StarFillIcon"].ToString()) : "resource://LanreDex.Assets.star-solid.svg";
                    }
                }
                else
                {
                    FavoriteIconGrid.IsVisible = false;
                    var file = Helpers.FileHelpers.ReadConfig();
                    var dictionary = file != null ? file.Data.Dictionary : null;
                    if (isFadeNecesary)
                    {
                        favoriteIcon.FadeTo(0, length: 80, easing: Easing.CubicInOut).ContinueWith(d =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                favoriteIcon.Source = dictionary?.ContainsKey("StarEmptyIcon") == true ? (dictionary["StarEmptyIcon"].ToString()) : "resource://LanreDex.Assets.star-regular.svg";
                                favoriteIcon.FadeTo(1, length: 80, easing: Easing.CubicInOut);
                            });
                        });
                    }
                    else
                    {
                        favoriteIcon.Source = dictionary?.ContainsKey("StarEmptyIcon") == true ? (dictionary["StarEmptyIcon"].ToString()) : "resource://LanreDex.Assets.star-regular.svg";
                    }
                }
                LoadPoints();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Animates a view from its current Bounds to the target rectangle. Each frame, every edge
        /// moves linearly as start + (target − start) × progress. For example, Top going from 0 to
        /// 100 is 50 at progress 0.5. Frames come every 16 ms over the default duration of 300 ms.
        /// SpringOut easing is used when the target sits above the start, and SinIn otherwise. With
        /// a null view, a new AbsoluteLayout that is not attached anywhere is animated instead.
        /// </summary>
        private async Task LayoutAnimationCustom(Rectangle rectangle, View view, uint indigent = 0, Action<double> action = null, Action callback = null, Color? color = null, Color? endColor = null, double duration = 300)
        {
            try
            {
                AbsoluteLayout absoluteLayout = new AbsoluteLayout();
                if (view != null)
                {
                    view.IsVisible = true;
                }
                else
                {
                    absoluteLayout.IsVisible = true;
                }

                // The start is captured once, before the animation begins. Later layout changes to
                // the view do not move the interpolation's origin.
                var startRectangle = view != null ? view.Bounds : absoluteLayout.Bounds;
                // Colours take effect only when both color and endColor are given. The background
                // starts at color and is then recomputed every frame through ChangeColor.
                if (color != null && endColor != null && view != null)
                    view.BackgroundColor = (Color)color;
                if (endColor != null && color != null && absoluteLayout != null)
                    absoluteLayout.BackgroundColor = (Color)color;

                Task task = null;
                // This background task only aborts any running "BackgroundColor" animations. All
                // of its exceptions are swallowed.
                task = new Task(() =>
                {
                    try
                    {
                        absoluteLayout.AbortAnimation("BackgroundColor");
                        view.AbortAnimation("BackgroundColor");
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Thread.Sleep(500);

                        try
                        {
                            task.Dispose();
                        }
                        catch
                        {
                        }

                    }
                });

                if (indigent != 0)
                {
                    // The delay is a synchronous sleep of indigent milliseconds on the calling
                    // thread, not an awaited delay. Callback then runs before the animation is
                    // committed.
                    Thread.Sleep((int)indigent);
                }
                if (callback != null)
                {
                    callback();
                }
                task.Start();
                uint rate = 16;
                new Animation((progress) =>
                {
                    if (view != null)
                    {
                        view.Layout(new Rectangle(startRectangle.Left + (rectangle.Left - startRectangle.Left) * progress,
                                       startRectangle.Top + (rectangle.Top - startRectangle.Top) * progress,
                                       startRectangle.Width + (rectangle.Width - startRectangle.Width) * progress,
                                       startRectangle.Height + (rectangle.Height - startRectangle.Height) * progress));
                    }
                    else
                    {
                        absoluteLayout.Layout(new Rectangle(startRectangle.Left + (rectangle.Left - startRectangle.Left) * progress,
                            startRectangle.Top + (rectangle.Top - startRectangle.Top) * progress,
                            startRectangle.Width + (rectangle.Width - startRectangle.Width) * progress,
                            startRectangle.Height + (rectangle.Height - startRectangle.Height) * progress));
                    }

                    // The optional action receives the raw progress value, from 0 to 1, on every
                    // frame.
                    if (action != null)
                    {
                        action(progress);

                    }
                    if (endColor != null && color != null && view != null)
                    {
                        view.BackgroundColor = ChangeColor((Color)endColor, (Color)color, progress);
                    }

                    if (endColor != null && color != null && absoluteLayout != null)
                    {
                        absoluteLayout.BackgroundColor = ChangeColor((Color)endColor, (Color)color, progress);
                    }
                }).Commit(view != null ? view : absoluteLayout, "AnimationPosition", rate, (uint)duration, (rectangle.Top < startRectangle.Top) ? Easing.SpringOut : Easing.SinIn, (v, d) =>
                {
                    try
                    {
                        if (view != null)
                            view.AbortAnimation("BackgroundColor");
                        if (absoluteLayout != null)
                            absoluteLayout.AbortAnimation("BackgroundColor");
                        task.Dispose();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs in finally so visibility is settled even if the aborts throw. A
                        // target with Top and Left both 0 counts as a collapse and hides the view;
                        // any other target leaves it visible.
                        if (view != null)
                            view.IsVisible = rectangle.Top == 0 && rectangle.Left == 0 ? false : true;
                        else
                            absoluteLayout.IsVisible = true;
                    }
                });
            }
            catch
            {

            }
            finally
            {

            }
        }
        /// <summary>
        /// Takes the RGB of the first colour, or of the second when the first is Transparent, and
        /// uses progress as the alpha. With endColor passed first at progress 0.25, the result is
        /// endColor's RGB at alpha 0.25. Over the animation it fades from invisible to opaque.
        /// </summary>
        private Color ChangeColor(Color firstColor, Color secondColor, double progress)
        {
            float startR = 0;
            float startG = 0;
            float startB = 0;
            try
            {
                if (firstColor == Color.Transparent)
                {
                    startR = ((float)secondColor.R);
                    startG = ((float)secondColor.G);
                    startB = ((float)secondColor.B);
                }
                else
                if (secondColor == Color.Transparent)
                {
                    startR = ((float)firstColor.R);
                    startG = ((float)firstColor.G);
                    startB = ((float)firstColor.B);
                }
                else
                {
                    startR = ((float)firstColor.R);
                    startG = ((float)firstColor.G);
                    startB = ((float)firstColor.B);
                }
            }
            catch
            {

            }
            return Color.FromRgb(startR, startG, startB).WithAlpha((float)progress);
        }

        /// <summary>
        /// Routes the quick-start row and its arrow animation to StartingLastSession, so they share
        /// the repeat-session behaviour and receive the same sender.
        /// </summary>
        private void QuickStart_Tapped(object sender, EventArgs e)
        {
            StartingLastSession(sender, e);
        }
        /// <summary>
        /// The shared GetVisibility flag works as a re-entry guard. When it is set, the tap is
        /// ignored; otherwise it is raised before launching. Android and iOS get different Google
        /// Maps direction URLs, and other platforms open nothing but still wait. Commas are
        /// replaced with dots, so "50,45" becomes "50.45", because a comma would split latitude and
        /// longitude in the query.
        /// </summary>
        private async void CellGoogleMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                var visibility = Helpers.GoogleMapsDialogHelpers.GetVisibility;
                if (visibility) return;
                Helpers.GoogleMapsDialogHelpers.GetVisibility = true;
                if (Device.RuntimePlatform == Device.Android)
                {
                    string latitude = Data.SelectStationSingletone.Instance.stations.Latitude.Replace(",", ".");
                    string longitude = Data.SelectStationSingletone.Instance.stations.Longitude.Replace(",", ".");
                    var uriAndroid = "http://maps.google.com/maps?daddr=" + latitude + "," + longitude + "&directionsmode=driving";
                    await Launcher.OpenAsync(uriAndroid);
                }
                if (Device.RuntimePlatform == Device.iOS)
                {

                    string latitude = Data.SelectStationSingletone.Instance.stations.Latitude.Replace(",", ".");
                    string longitude = Data.SelectStationSingletone.Instance.stations.Longitude.Replace(",", ".");
                    var uriIos = "https://www.google.com/maps/dir/?api=1&travelmode=driving&layer=traffic&destination=" + latitude + "," + longitude;
                    await Launcher.OpenAsync(uriIos);
                }
                // Keeps the guard raised for 2000 ms after launching, so repeated taps within that
                // window do nothing. The catch clears the flag so that a failed launch does not
                // leave it stuck.
                await Task.Delay(2000);
                Helpers.GoogleMapsDialogHelpers.GetVisibility = false;
            }
            catch
            {
                Helpers.GoogleMapsDialogHelpers.GetVisibility = false;
            }
        }
    }
}
