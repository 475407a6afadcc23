/*
 * Shows the customer's RFID and Plug&Charge cards as two lists, lets the user delete a card or
 * start adding one, and shows a badge for active charging sessions. Each time the page appears it
 * subscribes to App.ChargingSessionsUpdated, updates the badge, sets the label texts and rebuilds
 * both card lists from App.RFIDs. A deletion asks the user to confirm, calls the backend, reloads
 * the customer data into App.RFIDs and rebuilds the lists. Tapping the active-session badge opens
 * either one session's detail page or the main menu's session list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Helpers;
using LanreDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DeviceDisplay = Xamarin.Essentials.DeviceDisplay;

namespace LanreDex.Views.MAC1.LoginView.MAC1.PersonalInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RfidsCardPage : ContentPage
    {
        public RfidsCardPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Paired with the unsubscribe in OnDisappearing so the handler does not keep running
            // for a page that is no longer shown; the direct call after it fills the badge at once
            // instead of waiting for the next event.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
            LabelRfidsCard.Text = Res.MenuResource.RfidsCards+" / Plug&Charge";
            LabelRfidsCard.FontSize = 20;
            RfidCards.Text = Res.MenuResource.RfidsCards+ ":";
            AddRfid.Text = Res.MenuResource.AddRfid;
            PlugnChargelabel.Text = Res.MenuResource.AddPnc;
            PncLabel.Text = "Plug&Charge:";
            PncLabelCCS2.Text = Res.MenuResource.OnlyCCS2;

            SetSize();
            Refresh();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                // Only the count and the first session are used, so with several sessions the
                // badge colour follows whichever session the data manager returns first.
                var  result = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (result.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = result.Count.ToString();
                    var session = result.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // A reservation takes priority over idle when both dates are set; if neither
                    // is set, no colour is assigned here and the badge keeps whatever colour it
                    // already has.
                    if (session.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }

                    else if (session.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }


                }
                else if (result.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = result.Count.ToString();
                }
            }
            catch (Exception e)
            {
                // Failures in the fetch are only reported, so the badge keeps its previous state.
                Crashes.TrackError(e);
            }
        }

        void SetSize()
        {
            // There is no else branch, so displays 800 or wider keep the image heights set in the
            // XAML.
            if (DeviceDisplay.MainDisplayInfo.Width < 800)
            {
                PNCImage.HeightRequest = 150;
                RdidImg.HeightRequest = 130;
            }
        }

        void Refresh()
        {
            try
            {
                List<RfidCard> listP = new List<RfidCard>();
                List<RfidCard> listR = new List<RfidCard>();

                // The JSON round trip copies App.RFIDs into new RfidCard objects, so the sort
                // below never reorders the shared App.RFIDs list.
                var json = JsonConvert.SerializeObject(App.RFIDs);
                var list = JsonConvert.DeserializeObject<List<RfidCard>>(json);
                
                // Both stacks are cleared before anything is added, so repeated calls from
                // OnAppearing and DeleteRfid do not duplicate cells.
                rfidScroll.Children.Clear();
                pncScroll.Children.Clear();
                // Sorts newest first; a card whose creationDate is null makes the cast throw,
                // which goes to the catch below and leaves both stacks empty.
                list.Sort((a, b) => DateTime.Compare((DateTime) b.creationDate, (DateTime) a.creationDate));
                foreach (var item in list)
                {
                    // A Deleted value of null counts as not deleted, so only cards explicitly
                    // flagged true are hidden.
                    if (item.Deleted != true)
                    {
                        // Any type string other than the PnC name, including null, puts the card
                        // in the RFID list.
                        if (item.Type == RfidType.PnC.ToString())
                        {
                            var cell = new PncCell {BindingContext = item};
                            cell.OnRemoveButtonClickedD += DeleteRfid;
                            listP.Add(item);
                            pncScroll.Children.Add(cell);
                        }
                        else
                        {
                            listR.Add(item);
                            var cell = new RfidCell {BindingContext = item};
                            cell.OnRemoveButtonClickedD += DeleteRfid;
                            rfidScroll.Children.Add(cell);
                        }
                    }
                }

                // The "add" prompt and image for each section are shown only when that section has
                // no cards. For example, two RFID cards and no PnC cards hide the RFID prompt and
                // show the PnC prompt.
                if (listR.Count == 0)
                {
                    StackAAddRfid.IsVisible = true;
                    RdidImg.IsVisible = true;
                }
                else
                {
                    StackAAddRfid.IsVisible = false;
                    RdidImg.IsVisible = false;
                }

                if (listP.Count == 0)
                {
                    StackAAddPnc.IsVisible = true;
                    PNCImage.IsVisible = true;
                }
                else
                {
                    StackAAddPnc.IsVisible = false;
                    PNCImage.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Crashes.TrackError(e);
            }
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            // Returns early when App.IsClickDelayed(500) reports true, so the page is not popped.
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            await App.PopAsync();
        }

        private async void DeleteRfid(RFIDData cardData)
        {
            // The question text depends on the card type, so PnC cards and RFID cards get
            // different delete prompts.
            if (await DisplayAlert(null,
                cardData.Type == RfidType.PnC.ToString() ? Res.MenuResource.DeletePNC + "?" : 
                    Res.MenuResource.DeleteRFID + "?", 
                Res.CarsResources.Yes, Res.CarsResources.No))
            {
                // The customer data is reloaded and the lists rebuilt only when the delete call
                // returns true; on false or a declined prompt the list stays as it is.
                if (await App.RunTaskWithDelay(App.DataManager.DeleteRFID(cardData.Id, cardData.CustomerId.Value), null,15000,""))
                {
                    App.CustomerData =await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation, 15000, ""); 
                    // Refresh reads App.RFIDs, so it has to be replaced before the call below for
                    // the deleted card to disappear.
                    App.RFIDs = App.CustomerData.RFIDs;
                    Refresh();
                }
            }
        }

        private void ListViewRfidsCards_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            if (e.SelectedItem != null)
            {
                var chargingCard = (Card) e.SelectedItem;
                ((ListView) sender).SelectedItem = null;
            }
        }

        private async void ButtonCreateRfid_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The dialog returns the label of the tapped button, so the comparisons below must
                // use the same "RFID" and "Plug&Charge" strings passed here; Cancel matches
                // neither and nothing happens.
                string reservationOrCharging =
                    await DependencyService.Get<IAlert>().Display(null, Res.MenuResource.ChooseType, "RFID","Plug&Charge", Res.ChargingResource.Cancel);
                
                if (reservationOrCharging == "RFID")
                {
                    InstructionPage instructionPage = new InstructionPage();
                    await Navigation.PushAsync(instructionPage);
                    return;
                }

                if (reservationOrCharging == "Plug&Charge")
                {
                     // The true argument opens the instruction page for Plug&Charge, matching
                     // Plug_Tapped; the parameterless constructor is used for RFID.
                     InstructionPage instructionPage = new InstructionPage(true);
                    await Navigation.PushAsync(instructionPage);
                    return;
                }
            }
            catch (Exception ex)
            {
                // If the dialog or navigation throws, this page is popped before the error is
                // reported.
                await App.PopAsync();
                Crashes.TrackError(ex);
            }
        }

        private async void ButtonCreateRfidOnce_Clicked(object sender, EventArgs e)
        {
            try
            {
                InstructionPage instructionPage = new InstructionPage();
                await Navigation.PushAsync(instructionPage);
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Crashes.TrackError(ex);
            }
        }
        private async void Plug_Tapped(object sender, EventArgs e)
        {
            try
            {
                InstructionPage instructionPage = new InstructionPage(true);
                await Navigation.PushAsync(instructionPage);
            }
            catch (Exception ex)
            {
                await App.PopAsync();
                Crashes.TrackError(ex);
            }
        }

        private async void TapRfidInfo(object sender, EventArgs e)
        {
            // Both info popups use the same charging mode and flag and differ only in the card
            // type passed.
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Minute, false,RfidType.RFID));
        }
        private async void TapPNCInfo(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new InfoCharge(ChargingMode.Minute, false, RfidType.PnC));
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Copies the shared session list through JSON so that RemoveAll below does not change
            // App.ChargingSessions.
            var json = JsonConvert.SerializeObject(App.ChargingSessions);
            var list = JsonConvert.DeserializeObject<List<ChargingSession>>(json);

            // Drops finished sessions that had an idle tariff but never entered idle time, so they
            // do not count toward the single-session case.
            list.RemoveAll(s =>
                s.IdleTariffId.HasValue && !s.IdleStartDate.HasValue
                   && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With exactly one session left, its detail page opens directly; with zero or several,
            // the main menu's session list is opened instead.
            if (list.Count == 1)
            {
                var session = list.FirstOrDefault();
                // If the status string does not parse, status holds the enum's zero value and the
                // switch decides on that value.
                Enum.TryParse(session?.Status, out ChargingSessionStatusEnum status);
                switch (status)
                {
                    // Only ReservationStarted opens the reservation page; SessionStart and every
                    // other status open the charging view.
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session));
                        break;
                }
            }
            else
            {
                ((MainMenuView) App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }
    }
}
