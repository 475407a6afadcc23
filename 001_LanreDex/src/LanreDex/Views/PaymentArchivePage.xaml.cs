/*
 * Shows the customer's payment history for a chosen date range and adds it to the page 20 cells at
 * a time as the user scrolls. The constructor either opens the period picker or, when given one
 * payment, shows only that payment already expanded. Accept reads the two pickers and calls
 * RefreshData, which pages through payments and then charging sessions in batches of 1000 and
 * links sessions to payments. It then sorts the payments newest first and renders the first
 * portion. OnScrolled and AddScrollPortion then add further cells, sharing the payments list and
 * the countShowedPortion cursor with RefreshData. A badge for active charging sessions is
 * refreshed when the page appears and whenever App raises ChargingSessionsUpdated while the page
 * is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Controls;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentArchivePage : ContentCommonPage
    {
        /// <summary>
        /// Number of payment cells added at each step; it is also the cursor value after a refresh.
        /// </summary>
        const int ScrollPortion = 20;
        /// <summary>
        /// Set while a portion is being added, so further scroll events at the bottom do not start
        /// a second add before the first ends.
        /// </summary>
        volatile bool isAddingScrollPortion = false;
        
        /// <summary>
        /// Sorted result of the last refresh, or the single payment given to the constructor; cells
        /// exist only for its first countShowedPortion entries.
        /// </summary>
        List<Payment> payments;
        /// <summary>
        /// Captured from the pickers on Accept; RefreshData reads endDate.Value, so it must run
        /// only after Accept has set it.
        /// </summary>
        DateTime? startDate;
        DateTime? endDate;

        /// <summary>
        /// True while the period picker has been reopened over existing results with the calendar
        /// button; back and swipe then return to the results instead of leaving the page.
        /// </summary>
        bool calendarClicked;

        /// <summary>
        /// Index of the next payment to render. For example, with 45 payments a refresh shows 0..19
        /// (cursor 20), one scroll adds 20..39 (40), the next adds 40..44 (45), and after that 45
        /// &lt; 45 is false, so nothing more is added.
        /// </summary>
        int countShowedPortion = ScrollPortion;
        public PaymentArchivePage(PaymentData payment = null)
        {
            InitializeComponent();
            CalendarButton.IsEnabled = false;
            LabelStartDate.Text = PickerStartDate.Date.ToString("dd.MM.yyyy");
            LabelEndDate.Text = PickerEndDate.Date.ToString("dd.MM.yyyy");
            SetStaticLabels();

            // A single payment skips the period choice: results are shown at once and the calendar
            // button is enabled so a range can still be picked later.
            if (payment != null)
            {
                CalendarButton.IsEnabled = true;
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = true;
                LabelNoPayments.IsVisible = false;

                MainStackLayout.Children.Clear();

                // The JSON round trip builds the Payment model from the PaymentData by copying the
                // properties whose names match.
                payments = new List<Payment> { JsonConvert.DeserializeObject<Payment>(JsonConvert.SerializeObject(payment)) };
                // The list holds one entry, so setting the cursor to 1 keeps OnScrolled from
                // adding anything.
                countShowedPortion = 1;
                LabelNoPayments.IsVisible = false;
                MainStackLayout.Children.Clear();

                var paymArchiveStackCell = new PaymentArchiveStackCell
                {
                    BindingContext = payments[0]
                };

                MainStackLayout.Children.Add(paymArchiveStackCell);
                // Calls the cell's own tap handler on its MainGrid, as if the user had tapped it,
                // so the payment opens straight away.
                paymArchiveStackCell.ArchiveCell_Tapped(paymArchiveStackCell.FindByName<Grid>("MainGrid"), EventArgs.Empty);


                // Returning here skips the picker-first setup below, which is used only when no
                // payment is given.
                return;
            }

            // With no payment the page opens on the period picker, and the calendar button stays
            // disabled until Accept.
            calendarClicked = false;
            StackLayoutTimeChoice.IsVisible = true;
            ScrollViewReports.IsVisible = false;
            MainStackLayout.Children.Clear();
        }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;
        /// <summary>
        /// The hardware back button uses the same logic as the on-screen back button; returning
        /// true stops the platform's default pop.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ButtonBack_Tapped(null, null);
            return true;
        }

        private void SetStaticLabels()
        {
            ButtonAccept.Text = PaymentArchiveResource.Accept;
            LabelStringPeriod.Text = PaymentArchiveResource.SelectPeriod + ":";
            LabelFromDate.Text = PaymentArchiveResource.From;
            LabelByDate.Text = PaymentArchiveResource.By;

            LabelNoPayments.Text = PaymentArchiveResource.NoPayments;
            LabelPaymentHistory.Text = PaymentArchiveResource.PaymentArchive;
        }

        protected override void OnAppearing()
        {
            // Subscribe first, then run the handler once so the badge shows the current state
            // before any event arrives.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops App's event from calling into this page after it has left the
            // screen.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// Shows the number of active sessions on the badge, or hides the badge when there are
        /// none. As an async void event handler it catches every exception and reports it to App
        /// Center, so no error escapes to the caller.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                var activeSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (activeSessions.Count > 0)
                {
                    GridCircleActiveSessions.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();

                    // Only the first active session decides the colour: a reservation takes
                    // priority over idle, and in any other case the badge keeps its previous
                    // colour.
                    var session = activeSessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;

                    if (session.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (session.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (activeSessions.Count <= 0)
                {
                    GridCircleActiveSessions.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = activeSessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Returns early when App.IsClickDelayed(500) reports true, so quick repeated taps do
            // not navigate twice.
            if (App.IsClickDelayed(500))
                return;

            // If the picker was reopened over results, go back to the results; otherwise leave the
            // page.
            if (StackLayoutTimeChoice.IsVisible && calendarClicked)
            {
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = true;
            }
            else
            {
                await App.PopAsync();
            }
        }

        private async void ButtonAccept_Clicked(object sender, EventArgs e)
        {
            // Pickers return dates only, and RefreshData uses these stored values, not the
            // pickers, so a later picker change has no effect until Accept is pressed again.
            startDate = PickerStartDate.Date;
            endDate = PickerEndDate.Date;
            CalendarButton.IsEnabled = true;
            StackLayoutTimeChoice.IsVisible = false;
            ScrollViewReports.IsVisible = true;
            LabelNoPayments.IsVisible = false;

            // Old cells are removed before loading; the activity popup stays up for the whole
            // RefreshData call, and PopAllPopups then removes it.
            MainStackLayout.Children.Clear();

            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            await RefreshData();
            await Navigation.PopAllPopups();

        }

        private async void OnScrolled(object sender, ScrolledEventArgs e)
        {
            var view = (sender as ScrollView);
            // ContentSize.Height - Height is the largest possible ScrollY. For example, with
            // content 3000 high and a view 800 high, the check fires once ScrollY reaches 2200.
            if (view.ContentSize.Height - view.Height <= e.ScrollY && !isAddingScrollPortion)
            {
                // Before the first load payments is null, so the lifted comparison is false and
                // nothing is added.
                if (countShowedPortion < payments?.Count)
                {
                    isAddingScrollPortion = true;

                    await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());

                    AddScrollPortion();

                    await Navigation.PopAllPopups();

                    isAddingScrollPortion = false;
                }
            }
        }

        private void AddScrollPortion()
        {
            // The end index is clamped to the list length, so the last portion may be shorter than
            // ScrollPortion.
            var endPortionIndex = countShowedPortion + ScrollPortion;

            if (endPortionIndex > payments.Count)
            {
                endPortionIndex = payments.Count;
            }

            for (int i = countShowedPortion; i < endPortionIndex; i++)
            {
                MainStackLayout.Children.Add(new PaymentArchiveStackCell
                {
                    BindingContext = payments[i]
                });
            }

            countShowedPortion = endPortionIndex;
        }

        private async Task RefreshData()
        {
            // Keyset paging: the Id of the last payment received is passed as skip, and the loop
            // repeats while a batch comes back with exactly 1000 items. For example, 2300 payments
            // take batches of 1000, 1000 and 300. An exact multiple of 1000 costs one extra call
            // that returns 0 and ends the loop.
            long? lastId = null;
            List<PaymentData> paymentDatas = new List<PaymentData>();
            List<PaymentData> tempDatas = new List<PaymentData>();
            do
            {
                // The upper bound is moved one day past endDate so that payments made on the
                // selected end day itself are covered.
                tempDatas = await App.RunTaskWithDelay<List<PaymentData>>(App.DataManager.SearchPayments(customerId: App.CustomerData?.Id
                                                                                                , createdDateFrom: startDate
                                                                                                , createdDateTo: endDate.Value.AddDays(1)
                                                                                                , skip: lastId)
                                                                                                                         , Navigation);
                if (tempDatas.Count > 0)
                {
                    paymentDatas.AddRange(tempDatas);
                    lastId = paymentDatas.Last().Id;
                }
            }
            while (tempDatas.Count == 1000);

            if (paymentDatas != null && paymentDatas.Count != 0)
            {
                if (paymentDatas.Count != 0)
                {
                    // This local list shadows the field until it is assigned below, so an empty or
                    // failed load leaves the previous field list in place.
                    var payments = JsonConvert.DeserializeObject<List<Payment>>(JsonConvert.SerializeObject(paymentDatas));

                    long? lastIdSession = null;
                    List<ChargingSessionData> chargingSessionDatas = new List<ChargingSessionData>();
                    List<ChargingSessionData> tempChSessionDatas = new List<ChargingSessionData>();
                    do
                    {
                        // Sessions are searched over the payment range widened by one day on each
                        // side, using the same last-Id paging; take 1000 matches the loop's stop
                        // condition.
                        tempChSessionDatas = await App.RunTaskWithDelay(App.DataManager.SearchChargingSessions(
                                                dateFrom: startDate?.AddDays(-1),
                                                dateTo: endDate?.AddDays(1),
                                                take: 1000,
                                                skip: lastIdSession),
                                                Navigation);
                        if (tempChSessionDatas.Count > 0)
                        {
                            chargingSessionDatas.AddRange(tempChSessionDatas);
                            lastIdSession = chargingSessionDatas.Last().Id;
                        }
                    }
                    while (tempChSessionDatas.Count == 1000);

                    if (chargingSessionDatas != null && chargingSessionDatas.Count != 0)
                    {
                        // Sessions are linked to payments only when at least one session was
                        // found; otherwise the payments are shown without them.
                        foreach (var payment in payments)
                        {
                            payment.SetChargingSession(chargingSessionDatas, startDate.Value, endDate.Value);
                        }
                    }

                    if (payments.Count != 0)
                    {
                        // The comparer takes b before a, which gives newest-first order by
                        // CreationDate.
                        payments.Sort((Payment a, Payment b) =>
                        {
                            return DateTime.Compare((DateTime)b.CreationDate, (DateTime)a.CreationDate);
                        });

                        this.payments = payments;

                        // The cursor is reset to ScrollPortion even when fewer payments are
                        // loaded; OnScrolled compares it against Count, so nothing extra is added.
                        countShowedPortion = ScrollPortion;

                        LabelNoPayments.IsVisible = false;
                        MainStackLayout.Children.Clear();
                        int maxSize = payments.Count < ScrollPortion ? payments.Count : ScrollPortion;
                        for (int i = 0; i < maxSize; i++)
                        {
                            // In this first portion, a payment in a currency other than the
                            // customer's default shows AccInCurrency as its AccountAmount.
                            if (payments[i].Currency != App.CustomerData.DefaultCurrency)
                            {
                                payments[i].AccountAmount = payments[i].AccInCurrency;
                            }
                            MainStackLayout.Children.Add(new PaymentArchiveStackCell
                            {
                                BindingContext = payments[i]
                            });
                        }
                    }
                    else
                    {
                        // Any empty result shows the no-payments label; the cells were already
                        // cleared by Accept.
                        LabelNoPayments.IsVisible = true;
                    }
                }
                else
                {
                    LabelNoPayments.IsVisible = true;
                }
            }
            else
            {
                LabelNoPayments.IsVisible = true;
            }
        }

        private void CalendarButton_Clicked(object sender, EventArgs e)
        {
            // Each press switches between the period picker and the results list.
            calendarClicked = !calendarClicked;
            if (calendarClicked)
            {
                StackLayoutTimeChoice.IsVisible = true;
                ScrollViewReports.IsVisible = false;
            }
            else
            {
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = true;
            }
        }

        private void LabelStartDate_Tapped(object sender, EventArgs e)
        {
            PickerStartDate.Focus();
        }

        private void PickerStartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // A start date in the future is moved back to now; otherwise, if it passed the end
            // date, the end date is moved up to it, so that start stays on or before end.
            if (PickerStartDate.Date > DateTime.Now)
            {
                PickerStartDate.Date = DateTime.Now;
            }
            else if (PickerEndDate.Date < PickerStartDate.Date)
            {
                PickerEndDate.Date = PickerStartDate.Date;
            }
            LabelStartDate.Text = PickerStartDate.Date.ToString("dd.MM.yyyy");
        }
        private void LabelEndDate_Tapped(object sender, EventArgs e)
        {
            PickerEndDate.Focus();
        }
        /// <summary>
        /// Swiping left works like the back button, with the same tap delay and the same return to
        /// the results list.
        /// </summary>
        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            if (StackLayoutTimeChoice.IsVisible && calendarClicked)
            {
                StackLayoutTimeChoice.IsVisible = false;
                ScrollViewReports.IsVisible = true;
            }
            else
            {
                await App.PopAsync();
            }
        }

        private void PickerEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // An end date in the future is moved back to now; an end date before the start date is
            // set equal to the start date.
            if (PickerEndDate.Date > DateTime.Now)
            {
                PickerEndDate.Date = DateTime.Now;
            }
            else if (PickerEndDate.Date < PickerStartDate.Date)
            {
                PickerEndDate.Date = PickerStartDate.Date;
            }
            LabelEndDate.Text = PickerEndDate.Date.ToString("dd.MM.yyyy");
        }

        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Works on a JSON copy of App.ChargingSessions, so RemoveAll leaves the shared list
            // untouched. A session is removed when it has an idle tariff, has no idle start yet
            // and its status is SessionDone.
            var ses = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            ses.RemoveAll((ChargingSession s) =>
            {
                if (s.IdleTariffId != null)
                {
                    if (s.IdleStartDate == null)
                    {
                        return s.Status == ChargingSessionStatusEnum.SessionDone.ToString();
                    }
                }
                return false;
            });

            // With exactly one session left, the page to open is chosen by its status; with zero
            // or several, the main menu's sessions list is opened instead.
            if (ses.Count == 1)
            {
                // Looks up the App's own session object by Id, so the pushed page gets that object
                // and not the copy.
                var ses1 = App.ChargingSessions.FirstOrDefault(s => s.Id == ses[0].Id);

                ChargingSessionStatusEnum newStatus;

                    Enum.TryParse(ses1?.Status, out newStatus);

                // A reservation in progress opens the reservation page; every other status,
                // including a value that TryParse could not read, opens the charging view.
                switch (newStatus)
                {
                    case (ChargingSessionStatusEnum.SessionStart):
                        {
                           await  App.PushAsync(new ChargingProcessView(ses1));
                            break;
                        }
                    case (ChargingSessionStatusEnum.ReservationStarted):
                        {
                            await App.PushAsync(new ReservProcessPage(ses1, true));
                            break;
                        }
                    default:
                        {
                            await  App.PushAsync(new ChargingProcessView(ses1));
                            break;
                        }
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }

        }
    }
}
