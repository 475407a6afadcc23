/*
 * Builds the payment archive page's whole view tree in code. The content row holds a date-range
 * chooser with an accept button, a hidden report list, and a hidden active-sessions shortcut with
 * a badge. Header background and top bar (back, title, calendar) are added after it. Theme colours
 * use dynamic resources, so they follow resource changes.
 */
using BadgeView.Shared;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using PanCardView;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Sharpnado.Shades;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using LanreDex.Controls;
using LanreDex.Helpers;
using LanreDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class PaymentArchivePage : ContentCommonPage
    {
#region -----------------Fields----------------- 

        PaymentArchivePage This;
        Grid GridActiveButton;
        StackLayout StackLayoutTimeChoice;
        Grid GridDatePick;
        Label LabelStringPeriod;
        Label LabelFromDate;
        NullableDatePicker PickerStartDate;
        Label LabelStartDate;
        Label LabelByDate;
        NullableDatePicker PickerEndDate;
        Label LabelEndDate;
        Button ButtonAccept;
        ScrollView ScrollViewReports;
        Label LabelNoPayments;
        StackLayout MainStackLayout;
        AbsoluteLayout GridCircleActiveSessions;
        BadgeView.Shared.BadgeView ActiveSessionsButtonBadge2;
        Grid CalendarButton;
        Label LabelPaymentHistory;
#endregion
#region -----------------Layout-----------------
        /// <summary>
        /// Checks page resources before application resources. A missing key yields null, which the
        /// GridLength unboxing cast would reject.
        /// </summary>
        object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            Application.Current.Resources.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Each date picker has transparent text and shares a cell with a tappable label added
        /// after it, so the label shows over the picker.
        /// </summary>
        void InitializeComponent()
        {
            This = this;
            Title = "Архив платежей";
            NavigationPage.SetHasNavigationBar(this, false);
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainBackgroundColor");

            var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var swipeGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeGesture.Swiped += OnSwipedLeft;
            rootGrid.GestureRecognizers.Add(swipeGesture);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindStaticResource("GridSize") });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.5, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92.5, GridUnitType.Star) });

            // Main content area
            GridActiveButton = new Grid();
            Grid.SetRow(GridActiveButton, 2);
            GridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            GridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            GridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            GridActiveButton.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            StackLayoutTimeChoice = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(80, 0, 80, 0),
                Margin = new Thickness(0, -40, 0, 40)
            };
            Grid.SetRowSpan(StackLayoutTimeChoice, 10);

            GridDatePick = new Grid();
            GridDatePick.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridDatePick.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridDatePick.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridDatePick.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            GridDatePick.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            LabelStringPeriod = new Label
            {
                Margin = new Thickness(0, 0, 0, 20),
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            LabelStringPeriod.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            Grid.SetRow(LabelStringPeriod, 0);
            Grid.SetColumnSpan(LabelStringPeriod, 2);
            GridDatePick.Children.Add(LabelStringPeriod);

            LabelFromDate = new Label
            {
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            LabelFromDate.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            Grid.SetRow(LabelFromDate, 1);
            Grid.SetColumn(LabelFromDate, 0);
            GridDatePick.Children.Add(LabelFromDate);

            var startDateGrid = new Grid();
            Grid.SetRow(startDateGrid, 1);
            Grid.SetColumn(startDateGrid, 1);

            PickerStartDate = new NullableDatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                Format = "d",
                TextColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            PickerStartDate.DateSelected += PickerStartDate_DateSelected;
            startDateGrid.Children.Add(PickerStartDate);

            LabelStartDate = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                Margin = new Thickness(5, 0),
                FontFamily = (string)FindStaticResource("FontsRobotLight"),
                Opacity = 0.75
            };
            LabelStartDate.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            var startDateTap = new TapGestureRecognizer();
            startDateTap.Tapped += LabelStartDate_Tapped;
            LabelStartDate.GestureRecognizers.Add(startDateTap);
            startDateGrid.Children.Add(LabelStartDate);
            GridDatePick.Children.Add(startDateGrid);

            LabelByDate = new Label
            {
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            LabelByDate.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            Grid.SetRow(LabelByDate, 2);
            Grid.SetColumn(LabelByDate, 0);
            GridDatePick.Children.Add(LabelByDate);

            var endDateGrid = new Grid();
            Grid.SetRow(endDateGrid, 2);
            Grid.SetColumn(endDateGrid, 1);

            PickerEndDate = new NullableDatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                Format = "d",
                TextColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            PickerEndDate.DateSelected += PickerEndDate_DateSelected;
            endDateGrid.Children.Add(PickerEndDate);

            LabelEndDate = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                Margin = new Thickness(5, 0),
                FontFamily = (string)FindStaticResource("FontsRobotLight"),
                Opacity = 0.75
            };
            LabelEndDate.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            var endDateTap = new TapGestureRecognizer();
            endDateTap.Tapped += LabelEndDate_Tapped;
            LabelEndDate.GestureRecognizers.Add(endDateTap);
            endDateGrid.Children.Add(LabelEndDate);
            GridDatePick.Children.Add(endDateGrid);

            StackLayoutTimeChoice.Children.Add(GridDatePick);

            var buttonShadows = new Shadows
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };
            buttonShadows.SetValue(Shadows.CornerRadiusProperty, 10);

            var bottomShade = new Shade();
            bottomShade.SetValue(Shade.BlurRadiusProperty, 10d);
            bottomShade.SetValue(Shade.OpacityProperty, 0.5);
            bottomShade.SetValue(Shade.OffsetProperty, new Point(1, 3));
            bottomShade.SetDynamicResource(Shade.ColorProperty, "shadowColor");

            var sideShade = new Shade();
            sideShade.SetValue(Shade.BlurRadiusProperty, 10d);
            sideShade.SetValue(Shade.OpacityProperty, 0.5);
            sideShade.SetValue(Shade.OffsetProperty, new Point(3, 0));
            sideShade.SetDynamicResource(Shade.ColorProperty, "shadowColor");

            buttonShadows.SetValue(Shadows.ShadesProperty, new List<Shade> { bottomShade, sideShade });

            ButtonAccept = new Button
            {
                HeightRequest = 45,
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = Color.FromHex("#41A250"),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                FontFamily = (string)FindStaticResource("FontsRobotMedium")
            };
            ButtonAccept.Clicked += ButtonAccept_Clicked;
            buttonShadows.Content = ButtonAccept;
            StackLayoutTimeChoice.Children.Add(buttonShadows);
            GridActiveButton.Children.Add(StackLayoutTimeChoice);

            ScrollViewReports = new ScrollView { IsVisible = false };
            Grid.SetRowSpan(ScrollViewReports, 10);
            ScrollViewReports.Scrolled += OnScrolled;

            var reportsGrid = new Grid();
            LabelNoPayments = new Label
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                HorizontalOptions = LayoutOptions.Center
            };
            LabelNoPayments.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            reportsGrid.Children.Add(LabelNoPayments);

            MainStackLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(5, 2, 5, 5)
            };
            reportsGrid.Children.Add(MainStackLayout);
            ScrollViewReports.Content = reportsGrid;
            GridActiveButton.Children.Add(ScrollViewReports);

            // Active sessions shortcut
            GridCircleActiveSessions = new AbsoluteLayout
            {
                Opacity = 0.9,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(GridCircleActiveSessions, 1);

            var activeSessionsStack = new StackLayout { Margin = new Thickness(0) };
            AbsoluteLayout.SetLayoutBounds(activeSessionsStack, new Rectangle(0, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(activeSessionsStack, AbsoluteLayoutFlags.PositionProportional);
            var activeSessionsTap = new TapGestureRecognizer();
            activeSessionsTap.Tapped += ActiveSessionClicked;
            activeSessionsStack.GestureRecognizers.Add(activeSessionsTap);

            var activeSessionsPancake = new Xamarin.Forms.PancakeView.PancakeView
            {
                HeightRequest = 34,
                Padding = new Thickness(11),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            activeSessionsPancake.SetValue(Xamarin.Forms.PancakeView.PancakeView.ShadowProperty, new DropShadow
            {
                Color = Color.Black,
                Offset = new Point(0, 2),
                Opacity = 0.3f,
                BlurRadius = 1f
            });
            activeSessionsPancake.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadius(30, 0, 30, 0));

            var sessionsIconGrid = new Grid();
            var sessionsIcon = new SvgCachedImage
            {
                HeightRequest = 45,
                WidthRequest = 45,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Source = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.Menu.SessionsB.svg")
            };
            sessionsIconGrid.Children.Add(sessionsIcon);
            activeSessionsPancake.Content = sessionsIconGrid;
            activeSessionsStack.Children.Add(activeSessionsPancake);
            GridCircleActiveSessions.Children.Add(activeSessionsStack);

            ActiveSessionsButtonBadge2 = new BadgeView.Shared.BadgeView
            {
                Text = "1",
                BadgeColor = Color.FromHex("#00A2D3"),
                Margin = new Thickness(0, 0, 0, 40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true
            };
            AbsoluteLayout.SetLayoutBounds(ActiveSessionsButtonBadge2, new Rectangle(0, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(ActiveSessionsButtonBadge2, AbsoluteLayoutFlags.PositionProportional);
            GridCircleActiveSessions.Children.Add(ActiveSessionsButtonBadge2);
            GridActiveButton.Children.Add(GridCircleActiveSessions);

            rootGrid.Children.Add(GridActiveButton);

            // Header background
            var headerBackgroundGrid = new Grid { Margin = new Thickness(-5, -5, -5, 0) };
            Grid.SetRowSpan(headerBackgroundGrid, 2);

            var headerButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                IsVisible = false
            };
            headerButton.SetDynamicResource(Button.BorderColorProperty, "personalButtonBackground");
            headerButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            headerBackgroundGrid.Children.Add(headerButton);

            var headerFrame = new MaterialFrame
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            headerFrame.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
            headerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            headerFrame.Elevation = Device.RuntimePlatform == Device.Android ? 12d : Device.RuntimePlatform == Device.iOS ? 2d : 0d;
            headerBackgroundGrid.Children.Add(headerFrame);
            rootGrid.Children.Add(headerBackgroundGrid);

            // Top bar
            var topBarGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(topBarGrid, 1);
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(78.6, GridUnitType.Star) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });

            var backButtonGrid = new Grid();
            Grid.SetColumn(backButtonGrid, 1);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += ButtonBack_Tapped;
            backButtonGrid.GestureRecognizers.Add(backTap);

            var backIcon = new SvgCachedImage
            {
                HeightRequest = 19,
                WidthRequest = 19,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 2, 8, 0)
            };
            backIcon.SetDynamicResource(CachedImage.SourceProperty, "BackIcon");
            backButtonGrid.Children.Add(backIcon);
            topBarGrid.Children.Add(backButtonGrid);

            CalendarButton = new Grid { IsEnabled = false };
            Grid.SetColumn(CalendarButton, 3);
            var calendarTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            calendarTap.Tapped += CalendarButton_Clicked;
            CalendarButton.GestureRecognizers.Add(calendarTap);

            var calendarIcon = new SvgCachedImage
            {
                HeightRequest = 21,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            calendarIcon.SetDynamicResource(CachedImage.SourceProperty, "CalendarIcon");
            CalendarButton.Children.Add(calendarIcon);
            topBarGrid.Children.Add(CalendarButton);

            var titleGrid = new Grid();
            Grid.SetColumn(titleGrid, 2);
            LabelPaymentHistory = new Label
            {
                Margin = new Thickness(9, 0),
                Style = (Style)FindStaticResource("TopLabelStyle")
            };
            LabelPaymentHistory.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            titleGrid.Children.Add(LabelPaymentHistory);
            topBarGrid.Children.Add(titleGrid);

            rootGrid.Children.Add(topBarGrid);

            Content = rootGrid;
        }
#endregion
    }
}
