/*
 * Builds the start screen from its XAML and shows one of two animated elements chosen by runtime
 * platform; any failure while building is reported to App Center Crashes and then rethrown.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartView
    {
        public StartView()
        {
            try
            {
                InitializeComponent();

                // Only the exact platform string "iOS" picks the iOS element; every other platform
                // gets the Android one.
                if (Device.RuntimePlatform == "iOS")
                {
                    GifIos.IsVisible = true;
                    GifAnroid.IsVisible = false;
                }
                else
                {
                    GifIos.IsVisible = false;
                    GifAnroid.IsVisible = true;

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Rethrowing after reporting means the caller still sees the construction failure.
                throw;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
