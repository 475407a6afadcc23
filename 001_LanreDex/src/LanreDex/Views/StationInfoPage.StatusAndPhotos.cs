/*
 * Refreshes the active charging session badge and the station's port status, and switches the page
 * to a full-screen photo viewer when a station image is tapped. UpdatePortStatus starts the
 * session refresh without awaiting it, then swaps in the latest copy of the station from
 * App.AllStations and schedules UpdatePorts on the main thread. Errors in the session refresh and
 * the image handler are reported to App Center Crashes rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using PanCardView;
using Stormlion.PhotoBrowser;
using LanreDex.Controls;
using LanreDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using Point = Xamarin.Forms.Point;

namespace LanreDex.Views
{
    public partial class StationInfoPage : ContentPage
    {
        /// <summary>
        /// Because this is async void, callers cannot await it or see its exceptions, so everything
        /// is caught inside.
        /// </summary>
        private async void SetAciveSessionButton()
        {
            try
            {
                var currentSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (currentSessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = currentSessions.Count.ToString();
                    var tempSession = currentSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // The colour comes from the first session only: a reservation wins over idle,
                    // and if neither date is set the badge keeps its previous colour.
                    if (tempSession.ReservationStartDate != null)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    else if (tempSession.IdleStartDate != null)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                }
                else if (currentSessions.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = currentSessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void UpdatePortStatus(bool isNumberChanged)
        {
            SetAciveSessionButton();
            // When no station matches, FirstOrDefault yields a default pair whose Value is null,
            // so the current station is kept.
            var updatedStation = App.AllStations.FirstOrDefault(s => s.Value.Id == station.Id).Value;
            if (updatedStation != null)
            {
                station = updatedStation;
                // UpdatePorts is marshalled to the UI thread.
                Device.BeginInvokeOnMainThread(UpdatePorts);
            }
        }

        void OnImageTapped(object sender, EventArgs args)
        {
            try
            {
                Image cachedImage = (Image)sender;
                ImageSource imgSource = cachedImage.Source;

                var photoBrowser = new PhotoBrowser { EnableGrid = false };
                photoBrowser.Photos = new List<Photo>();
                foreach (var image in StationImages)
                {
                    // Any source that is not a UriImageSource throws InvalidCastException here,
                    // which the catch below records.
                    photoBrowser.Photos.Add(new Photo { URL = ((UriImageSource)image.Source).Uri.ToString() });
                }
                countImg = 1;
                // With three images this shows "1 of 3".
                Indexer.Text = countImg.ToString() + " of " + StationImages.Count.ToString();
                This.Content = PhotoViewer;
                // The carousel starts on the first image so that it matches the counter.
                CarouselStationsFull.SelectedIndex = 0;
                ScrollViewMain.IsVisible = false;
                PhotoViewer.IsVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
