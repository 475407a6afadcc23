/*
 * Shows the user's saved bank cards, lets them choose the main card and whether refunds go to a
 * card or to the main account, and shows a badge for active charging sessions. On appearing it
 * subscribes to App.StationsUpdated, refreshes the sessions, rebuilds the card list from
 * App.Cards, sets the refund picker from the customer's comma-separated Settings, then applies
 * labels and empty-state visibility; on disappearing it unsubscribes. The isAppearing flag is
 * shared by OnAppearing and the picker handler so that index changes made by code do not prompt
 * the user or send settings to the backend.
 */
using Lottie.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using LanreDex.Helpers;
using Xamarin.Essentials;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardsPage : ContentPage
    {
        /// <summary>
        /// Set while code changes PickerRefundMethod.SelectedIndex, so
        /// PickerRefundMethod_CheckedChanged returns without asking the user or saving.
        /// </summary>
        private bool isAppearing = false;

        public System.Reflection.Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }
        public CardsPage()
        {
            InitializeComponent();
            // LoadDataTemplate is passed as the template factory, so it is called to build each
            // row; root gives the rows a reference back to this page.
            ListViewCards.ItemTemplate = new DataTemplate(new CardRowTemplate { root = this }.LoadDataTemplate);

            // Clearing the selection lets the same row be chosen again; the null-item event this
            // raises is ignored by handlers that check for null, as ListViewCards_ItemSelected
            // does.
            ListViewCards.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
        }

        public void SetStaticLabels()
        {
            LabelAddCard.Text = BankCardsResource.AddCard + "*";
            LabelBankCards.Text = BankCardsResource.BankCards;
            SecurLabel.Text = PersonalDataResource.SecurityText;
            SecureLabel.Text = PersonalDataResource.SecurityText;
            // Removing and re-adding each grid puts the four grids last in StackRefundType in a
            // fixed order (title, type, picker, description), the same on every call.
            StackRefundType.Children.Remove(GridRefundTypeTitle);
            StackRefundType.Children.Add(GridRefundTypeTitle);
            StackRefundType.Children.Remove(GridRefundType);
            StackRefundType.Children.Add(GridRefundType);
            StackRefundType.Children.Remove(GridPickerRefundType);
            StackRefundType.Children.Add(GridPickerRefundType);
            StackRefundType.Children.Remove(GridDisc);
            StackRefundType.Children.Add(GridDisc);
            LabelRefundToVirtualAccount.Text = ChargingResource.ReturnToMainAccount;
            LabelRefundToCard.Text = ChargingResource.ReturnToCard;
            LabelRefundType.Text = ChargingResource.RefundMethod;
            // MainDisplayInfo.Width is in pixels; on narrow screens the no-card label loses its
            // margin.
            if (DeviceDisplay.MainDisplayInfo.Width < 800)
            {
                StackNoCarLabel.Margin = new Thickness(0);
            }

        }

        protected override void OnAppearing()
        {
            // Unsubscribed in OnDisappearing, so repeated visits do not add duplicate handlers.
            App.StationsUpdated += App_ChargingSessionsUpdated;
            // Called once directly so the badge is current without waiting for the next event.
            App_ChargingSessionsUpdated(true);

            // The JSON round trip makes fresh Card objects, and App.Cards and ItemsSource then
            // point to the same new list, so the ListView rebinds every row.
            ListViewCards.ItemsSource = App.Cards = JsonConvert.DeserializeObject<List<Card>>(JsonConvert.SerializeObject(App.Cards));
            EditButton.IsVisible = App.Cards.Count != 0;
            EditButton.IsEnabled = App.Cards.Count != 0;
            // Guards the SelectedIndex assignments below from triggering the confirmation dialog.
            isAppearing = true;
            // Settings is a comma-separated list; for example "RM" splits to ["RM"] and selects
            // index 1 (main account), while a null CustomerData or Settings gives null and selects
            // index 0 (card).
            var settings = App.CustomerData?.Settings?.Split(',');
            if (settings != null && settings.Contains(SettingEnum.RM.ToString()))
            {
                PickerRefundMethod.SelectedIndex = 1;
                LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            else
            {
                PickerRefundMethod.SelectedIndex = 0;
                LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            isAppearing = false;

            SetStaticLabels();
            base.OnAppearing();

            // The empty state (no-cards stack, secure label, card image) and the scroll view are
            // shown in opposite cases.
            StackNoCards.IsVisible = App.Cards == null || App.Cards.Count == 0;
            StackNoCards.Margin = new Thickness(0);
            SecureLabel.IsVisible = App.Cards == null || App.Cards.Count == 0;
            CardImage.IsVisible = App.Cards == null || App.Cards.Count == 0;
            CardScrollView.IsVisible = App.Cards.Count != 0;
        }

        protected override void OnDisappearing()
        {
            App.StationsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// The fetched sessions replace App.ChargingSessions; if the call fails, the error goes to
        /// App Center and the badge is drawn from the previous queue.
        /// </summary>
        private async void App_ChargingSessionsUpdated(bool changes)
        {

            try
            {
                App.ChargingSessions = new ConcurrentQueue<ChargingSessionData>(await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            if (App.ChargingSessions.Count > 0)
            {
                ActiveSessionLayout.IsVisible = true;
                ActiveSessionsButtonBadge2.Text = App.ChargingSessions.Count.ToString();

                // Only the first queued session sets the badge colour: purple if it has a
                // reservation start, amber if it has an idle start, otherwise the colour is left
                // as it was.
                var session = App.ChargingSessions.First();

                ActiveSessionsButtonBadge2.IsVisible = true;

                if (session.ReservationStartDate.HasValue)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                }
                else if (session.IdleStartDate.HasValue)
                {
                    ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                }
            }
            else if (App.ChargingSessions.Count <= 0)
            {
                ActiveSessionLayout.IsVisible = false;
                ActiveSessionsButtonBadge2.IsVisible = false;
                ActiveSessionsButtonBadge2.Text = App.ChargingSessions.Count.ToString();
            }
        }

        private async void EditCell_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed()) return;
            // Edit always opens the main card; with no card marked main, the tap does nothing.
            Card card = App.Cards.Find(c => c.IsMain == true);
            if (card == null) return;
            await App.PushAsync(new CardsEditPage(null, card));
        }
        private async void PickerRefundMethod_CheckedChanged(object sender, EventArgs e)
        {
            if (isAppearing)
                return;

            // If the user declines, the index is flipped back with isAppearing set, so that change
            // does not reopen this dialog.
            bool change = await DisplayAlert(ChargingResource.Warning, MenuResource.SwitchRefundTypeQuestion, ChargingResource.Yes, ChargingResource.No);
            if (!change)
            {
                isAppearing = true;
                if (PickerRefundMethod.SelectedIndex == 1)
                    PickerRefundMethod.SelectedIndex = 0;
                else
                    PickerRefundMethod.SelectedIndex = 1;
                isAppearing = false;
                return;
            }

            var settings = App.CustomerData?.Settings?.Split(',');
            // The new Settings holds only RM when index 1 is chosen and no entries for index 0,
            // and it replaces the customer's whole Settings value when sent.
            List<SettingEnum> newSettings = new List<SettingEnum>();

            if (PickerRefundMethod.SelectedIndex == 1)
            {
                newSettings.Add(SettingEnum.RM);
                LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            else
            {
                LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }

            var newCustomerData = new CustomerData { Id = App.CustomerData.Id, Settings = String.Join(",", newSettings.ToArray()) };
            // The local Settings is updated only after the backend reports success, so a failed
            // save leaves the old value for the next OnAppearing.
            var result = await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(newCustomerData, false));
            if (result)
                App.CustomerData.Settings = newCustomerData.Settings;

        }

        private void LabelRefundToCard_Tapped(object sender, EventArgs e)
        {
            // The description text here matches what the picker handler and OnAppearing set for
            // the same index.
            PickerRefundMethod.SelectedIndex = 0;
            LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        private void LabelRefundToVirtualAccount_Tapped(object sender, EventArgs e)
        {
            PickerRefundMethod.SelectedIndex = 1;
            LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        private async void ImageCell_Tapped(object sender, EventArgs e)
        {
            // The tapped StackLayout's BindingContext is the Card of its row.
            Card card = (Card)((StackLayout)sender).BindingContext;
            if (card.IsMain) return;

            bool change = await DisplayAlert(null, BankCardsResource.MakeCardMain + "?", BankCardsResource.Yes, BankCardsResource.No);
            if (change)
            {
                // The main card number is stored both on Card and in App.CardsManager, and the
                // list is then rebuilt from fresh copies so every row binds again.
                Card.MainCardNumber = card.Number;

                App.CardsManager.MainCardNumber = Card.MainCardNumber;
                ListViewCards.ItemsSource = App.Cards = JsonConvert.DeserializeObject<List<Card>>(JsonConvert.SerializeObject(App.Cards));
            }
        }

        private async void ButtonAddCard_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
                return;
            await App.PushAsync(new CardsEditPage(null, null));
        }

        private async void ListViewCards_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (App.IsClickDelayed()) return;
            // Null arrives after the constructor's handler clears the selection.
            if (e.SelectedItem == null) return;
            Card card = (Card)e.SelectedItem;
            if (card.IsMain) return;

            bool change = await DisplayAlert(null, BankCardsResource.MakeCardMain + "?", BankCardsResource.Yes, BankCardsResource.No);
            if (change)
            {
                Card.MainCardNumber = card.Number;

                App.CardsManager.MainCardNumber = Card.MainCardNumber;
                ListViewCards.ItemsSource = App.Cards = JsonConvert.DeserializeObject<List<Card>>(JsonConvert.SerializeObject(App.Cards));
            }
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            // Both back paths share the same click-delay check with a value of 500 before popping
            // the page.
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Copies the session queue into a list of ChargingSession through JSON so entries can
            // be removed without touching App.ChargingSessions.
            var sessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            sessions.RemoveAll(s =>
            {
                // A session is dropped only when it has an idle tariff, has no idle start, and its
                // status is SessionDone; every other session stays.
                if (s.IdleTariffId != null)
                {
                    if (s.IdleStartDate == null)
                    {

                        return s.Status == ChargingSessionStatusEnum.SessionDone.ToString();
                    }
                }
                return false;
            });

            // With exactly one session left it opens that session directly; with zero or several
            // it opens the session list from the main menu page.
            if (sessions.Count == 1)
            {
                var session = sessions.FirstOrDefault();
                // If Status does not parse, status keeps the enum's default value and the switch
                // chooses a case by that value.
                ChargingSessionStatusEnum status; Enum.TryParse(session?.Status, out status);
                switch (status){
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        // Only a started reservation opens the reservation page; every other
                        // status opens the charging process view.
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                }
            }
            else
            {
                var mainMenuPage = ((MainMenuView)App.MasterCommonPage);
                mainMenuPage.CellSessions_Tapped(null, null);
            }
        }
    }
}
