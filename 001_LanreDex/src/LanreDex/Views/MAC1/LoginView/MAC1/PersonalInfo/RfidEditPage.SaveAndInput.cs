/*
 * Saves edits to a customer's RFID cards and Plug&Charge ids, and handles input, back navigation
 * and the active-session shortcut for the edit page. CreatePlugnCharge and UpdateRfid send changes
 * through App.DataManager. After a successful save they reload customer data into App.CustomerData
 * and App.RFIDs, then pop back to RfidsCardPage. Both search App.RFIDs for soft-deleted entries,
 * so a value used before is restored rather than created again. The back button and left swipe
 * share one rule: while LoaderStack shows, they cancel the loader instead of leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading;
using FFImageLoading.Transformations;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    public partial class RfidEditPage : ContentPage
    {
        /// <summary>
        /// If a deleted card with the same value exists, it is restored through UpdateRFID with
        /// Deleted and Blocked cleared; otherwise a new PnC card is created. If the server call
        /// returns false, nothing follows: no toast and no navigation.
        /// </summary>
        async void CreatePlugnCharge(string idCar, string comment)
        {
            try
            {
                // Only deleted entries are searched, so a live card with the same value goes to
                // the create branch.
                var rfid = App.RFIDs.FindAll(item => item.Deleted == true).Find(item => item.Value == idCar);
                if (rfid != null)
                {
                    rfid.Deleted = false;
                    // A null comment is stored as an empty string here, while the create branch
                    // stores the comment exactly as passed.
                    rfid.Comments = comment == null ? string.Empty : comment;
                    rfid.Blocked = false;
                    // The entry in App.RFIDs has already been modified in place before this call
                    // runs.
                    if (await App.RunTaskWithDelay(App.DataManager.UpdateRFID(rfid)))
                    {
                        var customerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                        App.CustomerData = customerData;
                        // App.RFIDs is replaced with the server's list, so later lookups see the
                        // restored or created card.
                        App.RFIDs = customerData.RFIDs;
                        Toast.ToastLong(Navigation, Res.MenuResource.PncAdded);
                        await App.PopToPage(typeof(RfidsCardPage));
                    }
                }
                else
                {
                    var updRfid = new RFIDData();

                    updRfid.Value = idCar;
                    updRfid.Type = RfidType.PnC.ToString();
                    updRfid.Comments = comment;
                    if (await App.RunTaskWithDelay(App.DataManager.CreateRFID(updRfid)))
                    {
                        var customerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                        App.CustomerData = customerData;
                        App.RFIDs = customerData.RFIDs;
                        Toast.ToastLong(Navigation, Res.MenuResource.PncAdded);
                        await App.PopToPage(typeof(RfidsCardPage));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the alert title with no body text, and the error
                // is also reported to App Center.
                await DisplayAlert(ex.Message, null, Res.ChargingResource.ok.ToUpper());
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// An empty value means only the comment of editRfid changes. Any other value is never
        /// written to editRfid. Instead editRfid is deleted, and either a deleted card with that
        /// value is restored or a new card is created. A failure in the second step creates
        /// editRfid again.
        /// </summary>
        async void UpdateRfid(string comment = "", string value = "")
        {
            try
            {
                // A null value does not match "" and so takes the replacement path below.
                if (value == "")
                {
                    editRfid.Comments = comment;

                    var deleteRes = await App.RunTaskWithDelay(App.DataManager.UpdateRFID(editRfid));
                    var updCustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);

                    App.CustomerData = updCustomerData;
                    App.RFIDs = updCustomerData.RFIDs;
                    Toast.ToastShort(Navigation, Res.MenuResource.Saved);
                    await App.PopToPage(typeof(RfidsCardPage));
                    return;
                }
                // The new list is a shallow copy, so changes to newRfid also change the matching
                // object inside App.RFIDs.
                var rfids = new List<RFIDData>(App.RFIDs.FindAll(item => item.Deleted == true));
                var newRfid = rfids.Find(item => item.Value == value);
                if (newRfid != null)
                {
                    newRfid.Deleted = false;
                    // An empty comment keeps the old card's text. For example, editing a card
                    // commented "Garage" to a previously deleted value with comment "" restores
                    // that card with "Garage".
                    if (comment != "")
                    {
                        newRfid.Comments = comment;
                    }
                    else
                    {
                        newRfid.Comments = editRfid.Comments;
                    }

                    // The old card is deleted first, and the restore is attempted only if the
                    // delete succeeds.
                    if (await App.RunTaskWithDelay(App.DataManager.DeleteRFID(editRfid.Id, (long)editRfid.CustomerId, false)))
                    {
                        if (await App.RunTaskWithDelay(App.DataManager.UpdateRFID(newRfid)))
                        {
                            var updCustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                            App.CustomerData = updCustomerData;
                            App.RFIDs = updCustomerData.RFIDs;
                            Toast.ToastLong(Navigation, Res.MenuResource.Saved);
                            await App.PopToPage(typeof(RfidsCardPage));
                        }
                        else
                        {
                            // The restore did not succeed, so the deleted card is created again.
                            await App.RunTaskWithDelay(App.DataManager.CreateRFID(editRfid));
                            // After the old card is created again, the page reloads customer data
                            // but shows no toast and stays open.
                            var restoredCustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                            App.CustomerData = restoredCustomerData;
                            App.RFIDs = restoredCustomerData.RFIDs;
                        }
                    }
                }
                else
                {
                    // The replacement takes its Type from editRfid, so it stays the same kind of
                    // card.
                    var rfid = new RFIDData() { Value = value };
                    if (comment != "")
                    {
                        rfid.Comments = comment;
                    }
                    else
                    {
                        rfid.Comments = editRfid.Comments;
                    }
                    rfid.Type = editRfid.Type;
                    if (await App.RunTaskWithDelay(App.DataManager.DeleteRFID(editRfid.Id, (long)editRfid.CustomerId, false)))
                    {
                        // This reload updates only App.CustomerData; App.RFIDs is refreshed after
                        // the create succeeds.
                        App.CustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                        if (await App.RunTaskWithDelay(App.DataManager.CreateRFID(rfid)))
                        {
                            var updCustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                            App.CustomerData = updCustomerData;
                            App.RFIDs = updCustomerData.RFIDs;
                            Toast.ToastShort(Navigation, Res.MenuResource.Saved);
                            await App.PopToPage(typeof(RfidsCardPage));
                        }
                        else
                        {
                            // The create did not succeed, so the deleted card is created again.
                            await App.RunTaskWithDelay(App.DataManager.CreateRFID(editRfid));
                            var restoredCustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                            App.CustomerData = restoredCustomerData;
                            App.RFIDs = restoredCustomerData.RFIDs;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here appear as a long toast, not as the alert used by CreatePlugnCharge.
                Toast.ToastLong(Navigation, ex.Message);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Behaves the same as ButtonBack_Tapped. The gesture is ignored when
        /// App.IsClickDelayed(500) returns true.
        /// </summary>
        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            // While the loader shows, swiping cancels the wait instead of leaving: the loader
            // hides, the timer stops if running and MainGrid returns.
            if (LoaderStack.IsVisible)
            {
                LoaderStack.IsVisible = false;
                if (timer != null)
                {
                    StopTimer();
                }
                MainGrid.IsVisible = true;
            }
            else
            {
                await App.PopAsync();
            }
        }
        void PickerStations_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The cast to object makes this a reference comparison with the picker's selected
                // item, so only the station whose own NameDistanceStr instance was selected
                // matches. If none matches, currentStation becomes null.
                currentStation = stations.Find(item => (object)item.NameDistanceStr == PickerStations.SelectedItem);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// In Plug&amp;Charge mode ButtonNext needs only a value. Otherwise it needs both a value
        /// and a comment. A disabled button is shown at opacity 0.5 with white text.
        /// </summary>
        void EntryValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isPlugnCharge)
            {

                if (EntryValue.Text != null && EntryValue.Text != string.Empty)
                {
                    ButtonNext.IsEnabled = true;
                    ButtonNext.Opacity = 1;
                }
                else
                {
                    ButtonNext.IsEnabled = false;
                    ButtonNext.TextColor = Color.White;
                    ButtonNext.Opacity = 0.5;
                }

            }
            else
            {
                if (EntryValue.Text != null && EntryComment.Text != null && EntryComment.Text != string.Empty && EntryValue.Text != string.Empty)
                {
                    ButtonNext.IsEnabled = true;
                    ButtonNext.Opacity = 1;
                }
                else
                {
                    ButtonNext.IsEnabled = false;
                    ButtonNext.TextColor = Color.White;
                    ButtonNext.Opacity = 0.5;
                }
            }

            // Each entry is dimmed to 0.35 opacity while empty and shown fully once it has text.
            if (EntryComment.Text != null && EntryComment.Text != string.Empty)
            {
                EntryComment.Opacity = 1;
            }
            else
            {
                EntryComment.Opacity = 0.35;
            }


            if (EntryValue.Text != null && EntryValue.Text != string.Empty)
            {
                EntryValue.Opacity = 1;
            }
            else
            {
                EntryValue.Opacity = 0.35;
            }
        }
        /// <summary>
        /// Same logic as OnSwipedLeft: it cancels a visible loader, otherwise it pops the page.
        /// </summary>
        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            if (LoaderStack.IsVisible)
            {
                LoaderStack.IsVisible = false;
                if (timer != null)
                {
                    StopTimer();
                }
                MainGrid.IsVisible = true;
            }
            else
            {
                await App.PopAsync();
            }

        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip gives a deep copy, so the RemoveAll below does not change the
            // shared App.ChargingSessions list.
            var chargingSessionsClone = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Removes sessions that have status SessionDone, an idle tariff, and no idle start
            // date.
            chargingSessionsClone.RemoveAll(s => s.IdleTariffId != null && (s?.IdleStartDate == null) && (s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
            // With exactly one session left, its page opens directly. With zero or several, the
            // main menu's sessions list opens instead.
            if (chargingSessionsClone.Count == 1)
            {
                var chargingSessionData = chargingSessionsClone.FirstOrDefault();
                ChargingSessionStatusEnum status;
                // If parsing fails, including a null status, status keeps the enum's zero value
                // and goes through the switch with that value.
                Enum.TryParse(chargingSessionData?.Status, out status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false));
                        break;
                    // Only ReservationStarted opens ReservProcessPage; every other status,
                    // SessionStart included, opens ChargingProcessView.
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(chargingSessionData, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(chargingSessionData, false));
                        break;
                }
            }
            else
            {
                (App.MasterCommonPage as MainMenuView).CellSessions_Tapped(null, null);
            }

        }
    }
}
