/*
 * Shows a popup telling the user that either the device is offline or the server is not
 * responding. The flag passed in picks the logo and labels, and the page also has a refresh
 * button. The constructor stores that state and draws the page, while OnAppearing and
 * OnDisappearing pair the keyboard subscription and set or clear shared App flags. The refresh
 * handler pings the server, pops the loading popups when the ping succeeds, then re-checks
 * reachability and redraws only if the connection state changed.
 */
using LanreDex.Helpers;
using System;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Threading.Tasks;

namespace LanreDex.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : PopupPage
    {
        private IKeyboardInteractions keyboardInteractions;
        private bool isInternetExist; 
   
        /// <summary>
        /// A true argument means the device is online but the server failed, and false means no
        /// connection. The App flag is raised before the UI is built and lowered again in
        /// OnDisappearing.
        /// </summary>
        public LoadingPage(bool isInternetExists)
        {
            App.IsNoInternetPageExist = true;
            isInternetExist = isInternetExists;
            keyboardInteractions = DependencyService.Get<IKeyboardInteractions>();
            InitializeComponent();
            SetStaticLabels();
            DrawLogo();
        }

        public Assembly SvgAssembly { get => typeof(App).GetTypeInfo().Assembly; }

        public void SetStaticLabels()
        {
            // The offline case uses connection-error texts, while the online case switches to
            // server-error texts and blanks the last label.
            if (!isInternetExist)
            {
                LabelConnectionError.Text = Resource.TextConnectionError;
                LabelOfflineFirst.Text = Resource.TextOfflineFirst + ".";
                LabelCheckYourInternetConnection.Text = Resource.TextCheckYourInternetConnection;
                LabelAndTryAgain.Text = Resource.TextAndTryAgain;
            }
            else
            {
                LabelConnectionError.Text = LanreDex.Res.MenuResource.ServerError;
                LabelOfflineFirst.Text = LanreDex.Res.MenuResource.ServerIsNotResponding + ".";
                LabelCheckYourInternetConnection.Text = LanreDex.Res.MenuResource.WeAreWorkingOnSolution;
                LabelAndTryAgain.Text = String.Empty;
            }
            ButtonNext.Text = Resource.TextRefresh;
        }
   
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is added here and removed in OnDisappearing, so it stays attached only
            // while the popup is shown, and every time the keyboard appears it is hidden again.
            keyboardInteractions.KeyboardIsShown += LoadingPage_KeyboardIsShown;
            keyboardInteractions.HideKeyboard();               
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.IsShowingLoadingPage = false;
            App.IsTransitionFromLoadingPage = true;
            keyboardInteractions.KeyboardIsShown -= LoadingPage_KeyboardIsShown;
            App.IsNoInternetPageExist = false;
        }    

        private void LoadingPage_KeyboardIsShown(object sender, EventArgs e)
        {
            keyboardInteractions.HideKeyboard();
        }

        private void DrawLogo()
        {
            // The 200 dpi size is converted to device pixels for the image request, while the
            // layout rectangle below uses 200 directly.
            var pixel = DependencyService.Get<IScreenHelper>().GetPixelsFromDpi(200);
            var iconWidth = pixel;
            var iconHeight = pixel;
            var iconPath = "resource://LanreDex.Assets.logo111.svg";
            if (isInternetExist)
            {
                iconPath = "resource://LanreDex.Assets.icon_no_server_connection.svg";
            }

            // The layout is cleared first because DrawLogo runs again from the refresh handler, so
            // the layout holds one image at a time.
            LogoLayout.Children.Clear();
            var image = new FFImageLoading.Svg.Forms.SvgCachedImage()
            {
                HeightRequest = pixel,
                Aspect = Aspect.AspectFit,
                WidthRequest = iconWidth,
                Source = iconPath
            };

            LogoLayout.Children.Add(image, new Rectangle(default(double), default(double), 200, 200), AbsoluteLayoutFlags.None);
        }

        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {            
            try
            {
                bool serverFlag = false;
                // While customer data is being fetched no ping is sent, so serverFlag stays false
                // and the popups are not popped.
                if (!App.IsGettingCustomerData)
                {
                    serverFlag = await App.DataManager.Ping();
                }
      
                if (serverFlag)
                {
                    await MyNavigationExtension.PopAllLoadingPagePopups(Navigation, true); 
                }

                // The reachability check gets 1000 ms, and racing it against a 1100 ms delay caps
                // the wait. If the delay wins, internetConnection stays false and the page is
                // treated as offline.
                var checkInternetConnection = CrossConnectivity.Current.IsReachable("google.com", 1000);
                bool internetConnection = false;

                if (await Task.WhenAny(checkInternetConnection, Task.Delay(1100)) == checkInternetConnection)
                {
                    internetConnection = checkInternetConnection.Result;
                }

                // The page redraws only when the state flips, for example from offline (false) to
                // online with the server down (true).
                if (isInternetExist != internetConnection)
                {                        
                    isInternetExist = internetConnection;
                    DrawLogo();
                    SetStaticLabels();
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
