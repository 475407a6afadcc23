/*
 * Runs a card payment page for a charging account or charging session and moves on to the next
 * page when the payment ends. The constructor stores the card and session settings, then calls
 * InitializeWebView. Without a card, the pay link opens outside the app. With a card, a
 * HybridWebView is embedded and RegisterCallbacks wires page events to navigation. The boolean
 * fields are one-way guards that keep repeated web events from popping or pushing pages more than
 * once.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Plugin.Messaging;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Serialization;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayConfirmView : ContentPage
    {
        /// <summary>
        /// AddFunds only tops up the account, so no charging session is fetched or stopped; any
        /// other type is tied to chargingSessionId.
        /// </summary>
        public enum PaymentType
        {
            AddFunds = 0,
            Card = 1
        }

        PaymentType paymentType;
        Models.Card card;
        XLabs.Forms.Controls.HybridWebView webViewPay;
        long chargingSessionId;
        bool isFirstLoad;
        bool isFromRefill;
        /// <summary>
        /// These flags start false and are only ever set to true, so each guarded action happens at
        /// most once for the life of the page.
        /// </summary>
        bool isPopPageStarted;
        bool isReserv;
        bool isPaymentError;
        bool isProcessStarted;
        bool isPageGanarated;

        /// <summary>
        /// chargingSessionId defaults to 0, which InitializeWebView treats as no session when no
        /// card is given.
        /// </summary>
        public PayConfirmView(Card card, string data, PaymentType paymentType, long chargingSessionId = 0, bool isFromRefill = false, bool isReserv = false)
        {
            InitializeComponent();

            this.card = card;
            this.paymentType = paymentType;
            this.chargingSessionId = chargingSessionId;
            this.isFromRefill = isFromRefill;
            this.isReserv = isReserv;

            InitializeWebView(data);
        }

        public System.Reflection.Assembly SvgAssembly { get; } = typeof(App).GetTypeInfo().Assembly;

        //======================
        //Начальная настройка
        //======================

        /// <summary>
        /// Выполняет установку статических лэйблов формы.
        /// </summary>
        public void SetStaticLabels()
        {
            LabelProofOfPayment.Text = BankCardsResource.ProofPayment;
        }

        //=========================
        //Реализация методов Views
        //=========================

        /// <summary>
        /// Происходит при появлении формы.
        /// </summary>
        protected override void OnAppearing()
        {
            isFirstLoad = true;
            SetStaticLabels();
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // BackButtonPressed is async void and is not awaited, so the base back handling goes
            // ahead while the session stop may still be running.
            BackButtonPressed();
            return base.OnBackButtonPressed();
        }

        private async void BackButtonPressed()
        {
            if (App.IsClickDelayed()) return;

            // For a session payment, leaving the page stops the session so it is not left open.
            if (paymentType != PaymentType.AddFunds)
                await App.RunTaskWithDelay(App.DataManager.StopChargingSession(chargingSessionId));
        }

        //--------------------
        //Методы
        //--------------------

        /// <summary>
        /// Выполняет регистрацию Callback для web страницы.
        /// </summary>
        private void RegisterCallbacks()
        {
            // Only a message that contains "CancelBtn" counts as a cancel; other cancelCallback
            // messages are ignored.
            webViewPay.RegisterCallback("cancelCallback", message =>
            {
                if (message.Contains("CancelBtn"))
                    PaymentError();
            });

            webViewPay.RegisterCallback("hrefCallback", href =>
            {
                // A URL with "success" or the portal host counts as finished; only when neither
                // matches is "error" checked.
                if (href.Contains("success") || href.Contains("charging-portal.example"))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The refill toast needs a URL with "success" and appears only before the
                        // first pop.
                        if (isFromRefill && !isPopPageStarted && href.Contains("success"))
                            Toast.ToastShort(Navigation, ChargingResource.AccountSuccessfullyRefill + "!");

                        if (paymentType == PaymentType.AddFunds)
                        {
                            // The page can report several matching URLs, and this guard pops the
                            // page only once.
                            if (!isPopPageStarted)
                            {
                                isPopPageStarted = true;
                                await App.PopAsync();
                            }
                        }
                        else
                        {
                            var chargingSessionData = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionId));

                            // isProcessStarted is set only after a session is found, so a null
                            // result lets a later URL try again.
                            if (chargingSessionData != null && !isProcessStarted)
                            {
                                isProcessStarted = true;

                                if (isReserv)
                                    await App.PushAsync(new ReservProcessPage(chargingSessionData, isFromMap: false));
                                else
                                    await App.PushAsync(new ChargingProcessView(chargingSessionData, true));
                            }
                        }
                    });
                }
                else if (href.Contains("error"))
                {
                    PaymentError();
                }
            });
        }

        /// <summary>
        /// Выполняет обработки отмены платежа.
        /// </summary>
        private void PaymentError()
        {
            // isPaymentError is set before the UI work is queued, so a cancel and an error URL
            // together still run this only once.
            if (isPaymentError)
                return;

            isPaymentError = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (paymentType != PaymentType.AddFunds)
                {
                    var chargingSessionData = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionId));

                    if (chargingSessionData != null)
            {
                // The session is stopped only while it is in SessionStart or PaymentProcess. In
                // any other status it is left alone, but the page is still popped.
                if (chargingSessionData.Status == ChargingSessionStatusEnum.SessionStart.ToString() ||
                    chargingSessionData.Status == ChargingSessionStatusEnum.PaymentProcess.ToString())
                        await App.RunTaskWithDelay(App.DataManager.StopChargingSession(chargingSessionId));
            }
            }
            await App.PopAsync();

            Toast.ToastShort(Navigation, ChargingResource.PaymentDeclined);
        });
        }


        /// <summary>
        /// Выполняет инициализацию web страницы.
        /// </summary>
        [Obsolete]
        private async void InitializeWebView(string data)
        {
            // With no card, the pay link opens outside the app and no callbacks are registered.
            // The process page is then pushed at once if a session exists.
            if (card == null)
            {
                Device.OpenUri(new Uri(BillingManager.GetPayLink(data)));

                if (chargingSessionId != 0)
            {
                    var chargingSessionData = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionId));

                    if (chargingSessionData != null)
                {
                        if (isReserv)
                            await App.PushAsync(new ReservProcessPage(chargingSessionData, isFromMap: false));
                        else
                            await App.PushAsync(new ChargingProcessView(chargingSessionData, true));
                    }
                }
            }
            else
            {
                // The web view is created and assigned before RegisterCallbacks, which needs
                // webViewPay to be non-null.
                StackPage.Children.Add(webViewPay = new XLabs.Forms.Controls.HybridWebView(new SystemJsonSerializer())
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                });

                RegisterCallbacks();

                // Each finished load injects the event script again, because a new page loses
                // earlier script.
                webViewPay.LoadFinished += async (sender, e) =>
                {
                    webViewPay.InjectJavaScript(BillingManager.GetEventRegisterScript());

                    if (card?.Number != null)
                    {
                        // isPageGanarated is set right after Source is assigned, so the loop keeps
                        // going until counter passes 10. That is 11 injections about 200 ms apart,
                        // roughly 2.2 s, giving the form time to appear before it is filled.
                        int counter = 0;
                        isFirstLoad = false;

                        do
                        {
                            webViewPay.InjectJavaScript(BillingManager.GetStartScript(
                                                            card?.Number, card?.ExpMonth + "/" + card?.ExpYear, card?.CVV));
                            await Task.Delay(200);
                            counter += 1;

                        } while (!isPageGanarated || counter <= 10);
                    }
                };

                webViewPay.Source = new UrlWebViewSource() { Url = BillingManager.GetPayLink(data) };
                isPageGanarated = true;
            }
        }


        /// <summary>
        /// Обработчик нажатия кнопки Назад.
        /// </summary>
        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // The user must confirm the cancel. BackButtonPressed then stops any session (not
            // awaited) while this page is popped.
            if (await DisplayAlert(ChargingResource.Warning, ChargingResource.CancelPayment + "?", ChargingResource.Yes, ChargingResource.No))
            {
                BackButtonPressed();
                await App.PopAsync();
            }
        }
    }
}
