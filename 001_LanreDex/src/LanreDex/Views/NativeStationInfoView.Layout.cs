/*
 * Builds the station card in code. An outer two-column grid has rows of 10, 30, 210 and 0 units. A
 * shadowed background spans rows 1 to 3, and the route button sits in rows 0 and 1. An info grid
 * holds the bound name and address labels, a fixed status label, an empty circle stack, a
 * quick-start strip and a hidden repeat-session button. Bindings such as Name and DistanceStr
 * resolve against the view's BindingContext.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Sharpnado.Shades;
using LanreDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class NativeStationInfoView : ContentView
    {
        private NativeStationInfoView This;
        private Grid MainGrid;
        /// <summary>
        /// These are the same objects added to MainGrid, so changing Height here resizes the card.
        /// Row3 starts at 0 and takes no space.
        /// </summary>
        private RowDefinition Row2;
        private RowDefinition Row3;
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
        private RowDefinition InfoRow6;
        private RowDefinition InfoRow7;
        private ColumnDefinition InfoColumn0;
        private ColumnDefinition InfoColumn1;
        private ColumnDefinition InfoColumn2;
        private ColumnDefinition InfoColumn3;
        private ColumnDefinition InfoColumn4;
        private ColumnDefinition InfoColumn5;
        private BoxView ViewBox;
        private Label StationName;
        private Label AddressName;
        private Label ActivityLabel;
        /// <summary>
        /// Starts empty: a centered horizontal stack in info row 4.
        /// </summary>
        private StackLayout CircleGrid;
        private Grid QuickStart;
        private Label QuickStartLabel;
        /// <summary>
        /// Starts hidden. Taps on its inner grids call StartingLastSession.
        /// </summary>
        private Grid repeatSessionButton;
        private Shadows ShadowRepeatButton;
        private Shade Sh3;
        private Shade Sh4;
        private Frame BackgroundFrameButton;
        private MaterialFrame BackgroundGridFrameButton;
        private Label LabelRepeatSessin;
        private Label LabelTypePort;
        /// <summary>
        /// Starts hidden, and InputTransparent lets taps pass through it.
        /// </summary>
        private Grid DistanceInfoGrid;
        private Label DistanceText;
        private Label TimeText;
        private Grid RouteButton;
        private Shadows RouteShadow;
        private Shade Sh5;
        private Shade Sh6;
        private ImageButton ButtonRoute;
        private Image RouteImg;
        /// <summary>
        /// Shares the route stack with RouteImg but starts hidden. Taps on the stack call
        /// CellGoogleMap_Tapped.
        /// </summary>
        private Image ToolImg;

        /// <summary>
        /// Builds the whole card in code. The row and column fields kept here are the same objects
        /// that were added to the grids.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;
            NavigationPage.SetHasNavigationBar(this, false);

            MainGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, -2),
                VerticalOptions = LayoutOptions.Fill
            };
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            Row2 = new RowDefinition { Height = 210 };
            MainGrid.RowDefinitions.Add(Row2);
            Row3 = new RowDefinition { Height = 0 };
            MainGrid.RowDefinitions.Add(Row3);

            #region Background

            Sh1 = new Shade { BlurRadius = 10, Opacity = 0.2, Offset = new Point(0, -1), Color = Color.Black };
            Sh2 = new Shade { BlurRadius = 10, Opacity = 0.2, Offset = new Point(0, 1), Color = Color.Black };

            BackgroundGridFrame = new MaterialFrame
            {
                ClassId = "ShadowUp",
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

            BackgroundGrid = new Frame
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10,
                Content = BackgroundGridFrame
            };
            BackgroundGrid.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
            BackgroundGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            Grid.SetRow(BackgroundGrid, 1);
            Grid.SetRowSpan(BackgroundGrid, 3);
            Grid.SetColumnSpan(BackgroundGrid, 2);

            var backgroundShadows = new Shadows
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Shades = new[] { Sh1, Sh2 },
                Content = BackgroundGrid
            };
            Grid.SetRow(backgroundShadows, 1);
            Grid.SetRowSpan(backgroundShadows, 3);
            Grid.SetColumnSpan(backgroundShadows, 2);
            MainGrid.Children.Add(backgroundShadows);

            #endregion

            #region InfoGrid

            InfoGrid = new Grid
            {
                Margin = new Thickness(10, 0, 0, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(InfoGrid, 1);
            Grid.SetRowSpan(InfoGrid, 2);
            Grid.SetColumnSpan(InfoGrid, 2);

            InfoRow0 = new RowDefinition { Height = GridLength.Auto };
            InfoRow1 = new RowDefinition { Height = GridLength.Auto };
            InfoRow2 = new RowDefinition { Height = GridLength.Auto };
            InfoRow3 = new RowDefinition { Height = GridLength.Auto };
            InfoRow4 = new RowDefinition { Height = GridLength.Auto };
            InfoRow5 = new RowDefinition { Height = GridLength.Auto };
            InfoRow6 = new RowDefinition { Height = GridLength.Auto };
            InfoRow7 = new RowDefinition { Height = GridLength.Auto };
            InfoGrid.RowDefinitions.Add(InfoRow0);
            InfoGrid.RowDefinitions.Add(InfoRow1);
            InfoGrid.RowDefinitions.Add(InfoRow2);
            InfoGrid.RowDefinitions.Add(InfoRow3);
            InfoGrid.RowDefinitions.Add(InfoRow4);
            InfoGrid.RowDefinitions.Add(InfoRow5);
            InfoGrid.RowDefinitions.Add(InfoRow6);
            InfoGrid.RowDefinitions.Add(InfoRow7);

            InfoColumn0 = new ColumnDefinition { Width = GridLength.Star };
            InfoColumn1 = new ColumnDefinition { Width = GridLength.Star };
            InfoColumn2 = new ColumnDefinition { Width = GridLength.Star };
            InfoColumn3 = new ColumnDefinition { Width = GridLength.Star };
            InfoColumn4 = new ColumnDefinition { Width = GridLength.Star };
            InfoColumn5 = new ColumnDefinition { Width = GridLength.Star };
            InfoGrid.ColumnDefinitions.Add(InfoColumn0);
            InfoGrid.ColumnDefinitions.Add(InfoColumn1);
            InfoGrid.ColumnDefinitions.Add(InfoColumn2);
            InfoGrid.ColumnDefinitions.Add(InfoColumn3);
            InfoGrid.ColumnDefinitions.Add(InfoColumn4);
            InfoGrid.ColumnDefinitions.Add(InfoColumn5);

            ViewBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 2,
                Margin = new Thickness(-4, 10, 0, 0),
                Opacity = 0.2,
                HeightRequest = 5
            };
            ViewBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainTextColor");
            var viewBoxGrid = new Grid();
            Grid.SetRow(viewBoxGrid, 0);
            Grid.SetColumn(viewBoxGrid, 0);
            Grid.SetColumnSpan(viewBoxGrid, 6);
            viewBoxGrid.Children.Add(ViewBox);
            InfoGrid.Children.Add(viewBoxGrid);

            StationName = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Opacity = 0.75,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0.5, 0, 1)
            };
            Grid.SetRow(StationName, 1);
            Grid.SetColumn(StationName, 0);
            Grid.SetColumnSpan(StationName, 4);
            StationName.SetBinding(Label.TextProperty, "Name");
            StationName.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            InfoGrid.Children.Add(StationName);

            AddressName = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Opacity = 0.75,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(AddressName, 2);
            Grid.SetColumn(AddressName, 0);
            Grid.SetColumnSpan(AddressName, 5);
            AddressName.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            AddressName.SetBinding(Label.TextProperty, "FullAddressShort");
            AddressName.Style = (Style)Application.Current.Resources["NormalLabelStyle"];
            InfoGrid.Children.Add(AddressName);

            ActivityLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Text = "Online",
                Opacity = 1,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 1, 0, 10),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(ActivityLabel, 3);
            Grid.SetColumn(ActivityLabel, 0);
            Grid.SetColumnSpan(ActivityLabel, 6);
            ActivityLabel.SetDynamicResource(Label.TextColorProperty, "darkGreenColor");
            InfoGrid.Children.Add(ActivityLabel);

            CircleGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(CircleGrid, 4);
            Grid.SetColumnSpan(CircleGrid, 6);
            InfoGrid.Children.Add(CircleGrid);

            #endregion

            #region QuickStart

            QuickStart = new Grid { Margin = new Thickness(0, 7, 0, 5) };
            Grid.SetRow(QuickStart, 5);
            Grid.SetColumnSpan(QuickStart, 6);
            var quickStartTap = new TapGestureRecognizer();
            quickStartTap.Tapped += QuickStart_Tapped;
            QuickStart.GestureRecognizers.Add(quickStartTap);

            var quickStartLine = new BoxView
            {
                Margin = new Thickness(100, 0, 110, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Opacity = 0.1,
                HeightRequest = 1
            };
            quickStartLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainTextColor");
            QuickStart.Children.Add(quickStartLine);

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
                RepeatMode = RepeatMode.Infinite,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 35,
                WidthRequest = 35
            };
            quickStartArrow.Clicked += QuickStart_Tapped;
            quickStartStack.Children.Add(quickStartArrow);

            QuickStart.Children.Add(quickStartStack);
            InfoGrid.Children.Add(QuickStart);

            #endregion

            #region RepeatSession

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

            BackgroundFrameButton = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Content = BackgroundGridFrameButton
            };

            ShadowRepeatButton = new Shadows
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Shades = new[] { Sh3, Sh4 },
                Content = BackgroundFrameButton
            };
            Grid.SetRow(ShadowRepeatButton, 1);
            repeatSessionButton.Children.Add(ShadowRepeatButton);

            var repeatButtonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(repeatButtonGrid, 1);
            var repeatButtonTap = new TapGestureRecognizer();
            repeatButtonTap.Tapped += StartingLastSession;
            repeatButtonGrid.GestureRecognizers.Add(repeatButtonTap);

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
            repeatButtonGrid.Children.Add(repeatButton);
            repeatSessionButton.Children.Add(repeatButtonGrid);

            var repeatContentGrid = new Grid
            {
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(4)
            };
            Grid.SetRow(repeatContentGrid, 1);
            var repeatContentTap = new TapGestureRecognizer();
            repeatContentTap.Tapped += StartingLastSession;
            repeatContentGrid.GestureRecognizers.Add(repeatContentTap);
            repeatContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            repeatContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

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
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.arrow-rotate-right-solid.svg")
            };
            repeatIconGrid.Children.Add(repeatIcon);
            repeatContentGrid.Children.Add(repeatIconGrid);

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
            repeatContentGrid.Children.Add(LabelRepeatSessin);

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
            repeatContentGrid.Children.Add(LabelTypePort);

            repeatSessionButton.Children.Add(repeatContentGrid);
            InfoGrid.Children.Add(repeatSessionButton);

            #endregion

            MainGrid.Children.Add(InfoGrid);

            #region Distance

            DistanceInfoGrid = new Grid
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 12, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                InputTransparent = true
            };
            Grid.SetRow(DistanceInfoGrid, 2);
            Grid.SetColumn(DistanceInfoGrid, 1);
            Grid.SetRowSpan(DistanceInfoGrid, 2);
            DistanceInfoGrid.RowDefinitions.Add(new RowDefinition());
            DistanceInfoGrid.RowDefinitions.Add(new RowDefinition());

            DistanceText = new Label
            {
                Opacity = 0.75,
                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            DistanceText.SetBinding(Label.TextProperty, "DistanceStr");
            DistanceText.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            DistanceInfoGrid.Children.Add(DistanceText);

            TimeText = new Label
            {
                Opacity = 0.75,
                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(TimeText, 1);
            TimeText.SetBinding(Label.TextProperty, "Time");
            TimeText.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            DistanceInfoGrid.Children.Add(TimeText);

            MainGrid.Children.Add(DistanceInfoGrid);

            #endregion

            #region Route

            RouteButton = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(10, 0, 5, 10)
            };
            Grid.SetColumnSpan(RouteButton, 2);
            Grid.SetColumn(RouteButton, 0);
            Grid.SetRowSpan(RouteButton, 2);
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RouteButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Sh5 = new Shade { BlurRadius = 10, Opacity = 0.2, Offset = new Point(0, -1), Color = Color.Black };
            Sh6 = new Shade { BlurRadius = 10, Opacity = 0.2, Offset = new Point(0, 1), Color = Color.Black };

            var routeMaterialFrame = new MaterialFrame
            {
                ClassId = "ShadowUp",
                Elevation = 2,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(-20),
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsEnabled = false
            };
            routeMaterialFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");

            var routeFrame = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Content = routeMaterialFrame
            };

            RouteShadow = new Shadows
            {
                CornerRadius = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(19, -7, 19, 6),
                Shades = new[] { Sh5, Sh6 },
                Content = routeFrame
            };
            Grid.SetColumn(RouteShadow, 4);
            Grid.SetColumnSpan(RouteShadow, 2);
            RouteButton.Children.Add(RouteShadow);

            ButtonRoute = new ImageButton
            {
                HeightRequest = 45,
                Margin = new Thickness(0, -20, 0, -10),
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 20
            };
            Grid.SetColumn(ButtonRoute, 4);
            Grid.SetColumnSpan(ButtonRoute, 2);
            ButtonRoute.SetBinding(VisualElement.BackgroundColorProperty, "RouteColor");
            ButtonRoute.Clicked += CellGoogleMap_Tapped;
            RouteButton.Children.Add(ButtonRoute);

            var routeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -20, 0, -10)
            };
            Grid.SetColumn(routeStack, 4);
            Grid.SetColumnSpan(routeStack, 2);
            var routeTap = new TapGestureRecognizer();
            routeTap.Tapped += CellGoogleMap_Tapped;
            routeStack.GestureRecognizers.Add(routeTap);

            RouteImg = new Image
            {
                HeightRequest = 15,
                WidthRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 2, 5, 0)
            };
            RouteImg.SetDynamicResource(Image.SourceProperty, "RouteIcon");
            routeStack.Children.Add(RouteImg);

            ToolImg = new Image
            {
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 2, 5, 0),
                Source = "port_constr.png"
            };
            routeStack.Children.Add(ToolImg);

            var routeDistance = new Label
            {
                TextColor = Color.White,
                Opacity = 0.75,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            routeDistance.SetBinding(Label.TextProperty, "DistanceStr");
            routeDistance.Style = (Style)Application.Current.Resources["NormalLabelStyle"];
            routeStack.Children.Add(routeDistance);

            RouteButton.Children.Add(routeStack);
            MainGrid.Children.Add(RouteButton);

            #endregion

            Content = MainGrid;
        }
    }
}
