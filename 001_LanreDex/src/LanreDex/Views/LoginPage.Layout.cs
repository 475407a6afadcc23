/*
 * Builds the login page's view tree in code and wires its controls to handlers elsewhere in the
 * partial class. Fonts are looked up from page resources, then application resources.
 */
using System;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class LoginPage : ContentCommonPage
    {
        /// <summary>
        /// The root row stars sum to 100, so each row is a percentage of the height. For example,
        /// the form in row 3 gets 32.2%.
        /// </summary>
        private void InitializeComponent()
        {
            Color greyColor = Color.FromHex("#9599A0");
            bool isIos = Device.RuntimePlatform == Device.iOS;

            This = this;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.8, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(17.5, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.2, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32.2, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.5, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(17.5, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6.3, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });

            MainGrid = new Grid();
            Grid.SetRowSpan(MainGrid, 9);
            rootGrid.Children.Add(MainGrid);

            // Logo
            LogoImage = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(LogoImage, 1);

            var logoStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };

            LogoSvg = new SvgCachedImage
            {
                WidthRequest = 285,
                HeightRequest = 285,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(LogoSvg, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            LogoSvg.SetDynamicResource(CachedImage.SourceProperty, "LogoIcon");
            logoStack.Children.Add(LogoSvg);

            LogoSvgGreen = new SvgCachedImage
            {
                WidthRequest = 285,
                HeightRequest = 285,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(LogoSvgGreen, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            LogoSvgGreen.SetDynamicResource(CachedImage.SourceProperty, "LogoIconGreen");
            logoStack.Children.Add(LogoSvgGreen);

            LogoImage.Children.Add(logoStack);
            rootGrid.Children.Add(LogoImage);

            // Login form
            var formGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.SetRow(formGrid, 3);

            var fieldsGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            for (int row = 0; row < 5; row++)
            {
                fieldsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            fieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.5, GridUnitType.Star) });
            fieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(69, GridUnitType.Star) });
            fieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.5, GridUnitType.Star) });

            LabelLogin = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontFamily = "Bold",
                Margin = isIos ? new Thickness(0) : new Thickness(4, 0, 0, 0)
            };
            Grid.SetRow(LabelLogin, 0);
            Grid.SetColumn(LabelLogin, 1);
            LabelLogin.SetDynamicResource(StyleProperty, "NormalLabelStyleLogin");
            LabelLogin.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            var labelLoginTap = new TapGestureRecognizer();
            labelLoginTap.Tapped += LabelLogin_Tapped;
            LabelLogin.GestureRecognizers.Add(labelLoginTap);
            fieldsGrid.Children.Add(LabelLogin);

            var loginStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Fill,
                ClassId = "Login",
                Margin = new Thickness(0)
            };
            Grid.SetRow(loginStack, 1);
            Grid.SetColumn(loginStack, 1);

            EntryLogin = new CustomEntry
            {
                Keyboard = Keyboard.Email,
                Opacity = 0.75,
                FontSize = 17,
                Margin = new Thickness(0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                FontFamily = (string)FindStaticResource("FontsRobotLight")
            };
            EntryLogin.SetDynamicResource(Entry.PlaceholderColorProperty, "mainTextColor");
            EntryLogin.SetDynamicResource(Entry.TextColorProperty, "mainTextColor");
            EntryLogin.Focused += EntryLogin_Focused;
            EntryLogin.Unfocused += EntryLogin_Unfocused;
            loginStack.Children.Add(EntryLogin);
            fieldsGrid.Children.Add(loginStack);

            LabelPass = new Label
            {
                FontFamily = "Bold",
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = isIos ? new Thickness(0) : new Thickness(4, 0, 0, 0)
            };
            Grid.SetRow(LabelPass, 2);
            Grid.SetColumn(LabelPass, 1);
            LabelPass.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            LabelPass.SetDynamicResource(StyleProperty, "NormalLabelStyle");
            var labelPassTap = new TapGestureRecognizer();
            labelPassTap.Tapped += LabelPass_Tapped;
            LabelPass.GestureRecognizers.Add(labelPassTap);
            fieldsGrid.Children.Add(LabelPass);

            var passwordStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                ClassId = "Password"
            };
            Grid.SetRow(passwordStack, 3);
            Grid.SetColumn(passwordStack, 1);

            var passwordGrid = new Grid();
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            ShowPasswordActualTrigger = new ShowPasswordTriggerAction
            {
                ShowIcon = "show.png",
                HideIcon = "hide.png"
            };

            EntryPassword = new CustomEntry
            {
                Opacity = 0.75,
                Keyboard = Keyboard.Default,
                FontSize = 17,
                FontFamily = (string)FindStaticResource("FontsRobotLight"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(EntryPassword, 0);
            Grid.SetColumnSpan(EntryPassword, 2);
            EntryPassword.Focused += EntryPassword_Focused;
            EntryPassword.Unfocused += EntryPassword_Unfocused;
            EntryPassword.SetDynamicResource(Entry.PlaceholderColorProperty, "mainTextColor");
            EntryPassword.SetBinding(Entry.IsPasswordProperty, new Binding("HidePassword", source: ShowPasswordActualTrigger));
            EntryPassword.SetDynamicResource(Entry.TextColorProperty, "mainTextColor");
            EntryPassword.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 20 });
            passwordGrid.Children.Add(EntryPassword);

            var showPasswordButton = new ImageButton
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 20
            };
            Grid.SetColumn(showPasswordButton, 1);
            showPasswordButton.SetDynamicResource(ImageButton.SourceProperty, "Hide");
            var showPasswordEvent = new EventTrigger { Event = "Clicked" };
            showPasswordEvent.Actions.Add(ShowPasswordActualTrigger);
            showPasswordButton.Triggers.Add(showPasswordEvent);
            passwordGrid.Children.Add(showPasswordButton);

            passwordStack.Children.Add(passwordGrid);
            fieldsGrid.Children.Add(passwordStack);

            var optionsStack = new StackLayout
            {
                Margin = new Thickness(0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(optionsStack, 4);
            Grid.SetColumn(optionsStack, 1);

            LabelRestorePass = new Label
            {
                TextColor = greyColor,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "Roboto-Light.ttf#Roboto-Light",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start
            };
            var restorePassTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            restorePassTap.Tapped += ResetPassword_Tapped;
            LabelRestorePass.GestureRecognizers.Add(restorePassTap);
            optionsStack.Children.Add(LabelRestorePass);

            var languageStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                MinimumWidthRequest = 150,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var pickerStack = new StackLayout
            {
                MinimumWidthRequest = 200,
                Orientation = StackOrientation.Vertical
            };

            LanguagePicker = new CustomPicker
            {
                TitleColor = greyColor,
                TextColor = greyColor,
                FontSize = 14,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "Roboto-Light.ttf#Roboto-Light",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            LanguagePicker.SelectedIndexChanged += LanguagePicker_SelectedIndexChanged;
            pickerStack.Children.Add(LanguagePicker);
            languageStack.Children.Add(pickerStack);

            arrowDownDark = new SvgCachedImage
            {
                Opacity = 0.5,
                WidthRequest = 10,
                HeightRequest = 10,
                IsVisible = true,
                Source = ImageSource.FromFile("arrow_down_white.svg")
            };
            languageStack.Children.Add(arrowDownDark);

            optionsStack.Children.Add(languageStack);
            fieldsGrid.Children.Add(optionsStack);

            formGrid.Children.Add(fieldsGrid);
            rootGrid.Children.Add(formGrid);

            // Buttons
            var buttonsGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(buttonsGrid, 5);
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.5, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(69, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.5, GridUnitType.Star) });

            ButtonLogin = new RoundedButton
            {
                FontSize = 17,
                Radius = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(ButtonLogin, 0);
            Grid.SetColumn(ButtonLogin, 1);
            ButtonLogin.Clicked += ButtonLogin_Clicked;
            ButtonLogin.SetDynamicResource(BackgroundColorProperty, "darkGreenColor");
            buttonsGrid.Children.Add(ButtonLogin);

            ButtonGuest = new RoundedButton
            {
                Radius = 10,
                FontSize = 17,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                PressedColor = "#1B212B",
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(ButtonGuest, 2);
            Grid.SetColumn(ButtonGuest, 1);
            ButtonGuest.Clicked += ButtonSkip_Clicked;
            ButtonGuest.SetDynamicResource(BackgroundColorProperty, "colorNoneBlack");
            buttonsGrid.Children.Add(ButtonGuest);

            rootGrid.Children.Add(buttonsGrid);

            // Registration
            var checkInGrid = new Grid();
            Grid.SetRow(checkInGrid, 7);

            LabelCheckIn = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 17,
                TextColor = greyColor,
                FontFamily = "Roboto-Light.ttf#Roboto-Light"
            };
            var checkInTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            checkInTap.Tapped += ButtonReg_Clicked;
            LabelCheckIn.GestureRecognizers.Add(checkInTap);
            checkInGrid.Children.Add(LabelCheckIn);
            rootGrid.Children.Add(checkInGrid);

            // Version
            var versionGrid = new Grid { BackgroundColor = Color.Transparent };
            Grid.SetRow(versionGrid, 8);

            LabelVersionApp = new Label
            {
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = isIos ? 12 : 10,
                FontFamily = "Roboto-Regular.ttf#Roboto-Regular",
                Margin = new Thickness(2, 0, 0, 10)
            };
            LabelVersionApp.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            var versionTap = new TapGestureRecognizer();
            versionTap.Tapped += Version_Tapped;
            LabelVersionApp.GestureRecognizers.Add(versionTap);
            versionGrid.Children.Add(LabelVersionApp);
            rootGrid.Children.Add(versionGrid);

            Content = rootGrid;
        }

        object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // Checked only after the page's own resources miss; null if neither holds the key.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
