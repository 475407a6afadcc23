/*
 * Runs a top-up screen: it shows the main and bonus balances, a carousel of payment methods chosen
 * by the customer's country, and an amount entry that is held to at most four digits before the
 * separator and two after it. The carousel's current item is stored in currentItem by
 * FramePayment_CurrentItemChanged, and ButtonNext_Clicked reads it to pick the payment provider.
 * Both the entry handlers and the amount parsing rely on separatorDouble, which the constructor
 * sets. OnAppearing subscribes to App events and OnDisappearing removes the same handlers, so the
 * two must stay paired to avoid handlers piling up across visits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrivio.Chargers.BackendCommon;
using FFImageLoading;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillPage : ContentCommonPage
    {
        /// <summary>
        /// Read again in OnAppearing, so a language change made while the page sits in the stack
        /// takes effect the next time it appears.
        /// </summary>
        private LanguageEnum language = App.GetProperty(key: "Language", defaultValue: LanguageEnum.en);
        /// <summary>
        /// The only decimal separator the amount entry accepts; typed commas are rewritten to it,
        /// and parsing uses the invariant culture to match.
        /// </summary>
        char separatorDouble;
        /// <summary>
        /// Resolved once in the constructor through DependencyService and used only by the Apple
        /// Pay branch of ButtonNext_Clicked.
        /// </summary>
        private IApplePayAuthorizer applePayAuthorizer;
        /// <summary>
        /// Set in the constructor and again each time ListPayOption is read; ButtonNext_Clicked
        /// puts it in front of "Pay".
        /// </summary>
        private char symbolApple;
        /// <summary>
        /// Bound as FramePayment's ItemsSource in the constructor and rebuilt by SetCarousel, so
        /// clearing and adding to it updates the carousel in place.
        /// </summary>
        public ObservableCollection<CardsModelCarousel> CardsInfo { get; set; } = new ObservableCollection<CardsModelCarousel>();
        public CardsDataTemplate CardDataSelector { get; set; } = new CardsDataTemplate();
        /// <summary>
        /// Starts as an empty item so ButtonNext_Clicked can read AboutCard before the carousel
        /// raises its first change event.
        /// </summary>
        private CardsModelCarousel currentItem = new CardsModelCarousel();
        private int carouselPosition;
        private bool isFromMenu;
        PayOption lastOptionObj;
        public RefillPage(bool isFromMenu = false)
        {
            InitializeComponent();
            this.isFromMenu = isFromMenu;
            var screenSizeD = DeviceDisplay.MainDisplayInfo;
            double width = screenSizeD.Width;
            double height = screenSizeD.Height;
            // These checks run in order and later matches overwrite earlier ones. For a width of
            // 1125, the first two set 70 and the equality check then sets 60. For a width of 750,
            // every check below 1290 matches, ending with inset 60 and a grid height of 4.7 star.
            if (width < 1290)
            {
                FramePayment.PeekAreaInsets = 70;
                indicatorView.Margin = new Thickness(0, 0, 0, 5);
            }
            if (width < 1126)
            {
                FramePayment.PeekAreaInsets = 70;
            }
            if (width == 1125)
            {
                FramePayment.PeekAreaInsets = 60;
            }
            if (width < 1100)
            {
                FramePayment.PeekAreaInsets = 60;
            }
            if (width < 800)
            {
                gridPay.Height = new GridLength(4.7, GridUnitType.Star);
                FramePayment.PeekAreaInsets = 60;
                indicatorView.Margin = new Thickness(0, 0, 0, 5);
            }
            // Adds a height check on top of the width to pick out one screen size for a slightly
            // shorter payment row.
            if (width == 1242)
            {
                if(DeviceDisplay.MainDisplayInfo.Height ==2208)
                {
                    gridPay.Height = new GridLength(4.5, GridUnitType.Star);

                }
            }
            // SK offers a single payment option (see ListPayOption), so peeking and swiping are
            // turned off for it.
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                FramePayment.PeekAreaInsets = 0;
                FramePayment.IsSwipeEnabled = false;
            }

            // Formatting 1.1 with the invariant culture always gives "1.1", so index 1 is '.'
            // whatever the device culture is.
            separatorDouble = 1.1.ToString(CultureInfo.InvariantCulture)[1];
            EntryMoney.Placeholder = $"0000{separatorDouble}00";
            symbolApple = '\uF8FF';
            applePayAuthorizer = DependencyService.Get<IApplePayAuthorizer>();

            FramePayment.ItemsSource = CardsInfo;
            // Set true here so the first OnAppearing builds the carousel. OnAppearing then clears
            // the flag, and later appearances skip the rebuild unless the flag is set again.
            App.isNeedUpdateCard = true;
        }

        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public void SetStaticLabels()
        {
            ButtonNext.Text = Res.BankCardsResource.TopUp;
            StackTariff.Text = Res.BankCardsResource.Main + ":";
            LabelPrice.Text = Res.BankCardsResource.Bonus + ":";
            LabelRefillScore.Text = Res.BankCardsResource.TopUp;
            LabelSelectTheChargingMode.Text = Res.BankCardsResource.SelectChargingMode + ":";
            LabelAmountOfReplenishment.Text = Res.BankCardsResource.DesiredAmount + ":";
            LabelCardForPayment.Text = Res.MenuResource.ChooseText + " " + Res.ChargingResource.PaymentMethod.ToLower() + ":";
            CurrencyEnum curr = CurrencyEnum.UAH;
            // When parsing succeeds, curr becomes the customer's default currency and its
            // translation is shown beside the amount entry.
            Enum.TryParse(App.CustomerData?.DefaultCurrency ?? string.Empty, out curr);
            EntryMoneyCurr.Text = curr.GetTranslation(language);

            // EUR bypasses the translated name and always shows the literal code.
            if (App.CustomerData.DefaultCurrency == CurrencyEnum.EUR.ToString())
            {
                EntryMoneyCurr.Text = "EUR";
            }
        }
        protected override void OnAppearing()
        {
            // Setting BindingContext to null before this makes every binding on the page
            // re-evaluate, even though the context object has not changed.
            BindingContext = null;
            BindingContext = this;
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            // Called once right away so the active-session badge is correct before the first event
            // arrives.
            App_ChargingSessionsUpdated();
            App.PropertyChanged += App_PropertyChanged;
            language = App.GetProperty(key: "Language", defaultValue: LanguageEnum.en);

            LabelMainTotalAmount.BindingContext = App.MainAcc;
            LabelMainTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            LabelBonusTotalAmount.BindingContext = App.BonusAcc;
            LabelBonusTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            // Swiping is turned off when fewer than two items exist, because there is nothing to
            // swipe to.
            if (App.isNeedUpdateCard)
            {
                App.isNeedUpdateCard = false;
                SetCarousel();
                if (CardsInfo.Count < 2)
                {
                    FramePayment.PeekAreaInsets = 0;
                    FramePayment.IsSwipeEnabled = false;
                }
            }

            SetStaticLabels();
            FramePayment.IsVisible = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.PropertyChanged -= App_PropertyChanged;
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// The handler is async void, so any failure in the fetch or the UI updates is caught here
        /// and reported to App Center rather than thrown.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {

                List<ChargingSessionData> data = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                // When sessions exist, the badge shows their count and its color is taken from the
                // first session only. A reservation color wins over an idle color. If neither date
                // is set, the badge keeps whatever color it had.
                if (data.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = data.Count.ToString();
                    ChargingSessionData session = data.First();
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
                else if (data.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = data.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Refreshes the balance labels only when App reports that "Accounts" changed; every other
        /// property name is ignored.
        /// </summary>
        private void App_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accounts")
            {
                LabelMainTotalAmount.BindingContext = App.MainAcc;
                LabelMainTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                LabelBonusTotalAmount.BindingContext = App.BonusAcc;
                LabelBonusTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
            }
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            // Returns at once when App.IsClickDelayed reports true, so repeated taps do not
            // navigate twice.
            if (App.IsClickDelayed())
            {
                return;
            }
            // A page opened from the menu returns to the main menu; otherwise it is popped off the
            // navigation stack.
            if (isFromMenu)
                App.OpenMainMenu();
            else
                await App.PopAsync();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler unsubscribes while it edits entry.Text, because each assignment would
            // otherwise fire it again. The finally block re-subscribes on every path, including
            // the early returns.
            var entry = (CustomEntryNumbers)sender;
            entry.TextChanged -= Entry_TextChanged;
            try
            {
                var curText = entry.Text;
                if (curText == string.Empty)
                    return;
                // check input only digit and separator, only 1 separator
                if (!curText.All(ch => ((char.IsDigit(ch)) || ((ch == '.' || ch == ',') && curText.Count(cr => cr == '.' || cr == ',') == 1))))
                {
                    entry.Text = curText.Remove(curText.Length - 1);
                    return;
                }
                // A comma is swapped for the invariant separator so the length checks below and
                // the later parse all see one form.
                if (curText.Contains(','))
                {
                    curText = curText.Replace(',', separatorDouble);
                    entry.Text = curText;
                }
                // if separator not found
                var startIndexOfSeparator = curText.IndexOf(separatorDouble);
                if (startIndexOfSeparator == -1)
                {
                    // Without a separator, at most four digits are allowed: typing a fifth digit
                    // after "1234" puts back "1234".
                    if (curText.Length > 4)
                    {
                        entry.Text = e.OldTextValue;
                    }
                    return;
                }
                // if more than 4 digits before separator or more than 2 after it 
                if (startIndexOfSeparator > 4 || (curText.Length - startIndexOfSeparator) > 3)
                {
                    entry.Text = e.OldTextValue;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                entry.TextChanged += Entry_TextChanged;
            }
        }

        /// <summary>
        /// Pads the amount to two decimals when the entry loses focus, so it always shows a
        /// complete money value.
        /// </summary>
        private void EntryMoney_Unfocused(object sender, FocusEventArgs e)
        {
            var oldStr = EntryMoney.Text;
            if (string.IsNullOrWhiteSpace(oldStr))
            {
                return;
            }
            // if separator not found
            var startIndexOfSeparator = oldStr.IndexOf(separatorDouble);
            if (startIndexOfSeparator == -1)
            {
                EntryMoney.Text = $"{oldStr}{separatorDouble}00";
                return;
            }
            // add end zeros
            var afterSeparatorCount = oldStr.Substring(startIndexOfSeparator).Length;
            if (afterSeparatorCount < 3)
            {
                if (afterSeparatorCount == 1)
                    EntryMoney.Text = $"{oldStr}00";
                else if (afterSeparatorCount == 2)
                    EntryMoney.Text = $"{oldStr}0";
            }
        }
        /// <summary>
        /// Does the same as ButtonBack_Tapped for a left swipe, including the guard against
        /// repeated gestures.
        /// </summary>
        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
            {
                return;
            }
            if (isFromMenu)
                App.OpenMainMenu();
            else
                await App.PopAsync();
        }

        /// <summary>
        /// Rebuilds CardsInfo from ListPayOption in list order, so the first option is the item
        /// shown first in the carousel.
        /// </summary>
        private void SetCarousel()
        {
            CardsInfo.Clear();
            foreach (PayOption payItem in ListPayOption)
            {
                CreatePayCard(payItem);
            };
            if (CardsInfo.Count < 2)
            {
                FramePayment.IsSwipeEnabled = false;
                FramePayment.PeekAreaInsets = 0;
            }

        }

        /// <summary>
        /// Builds a new list on every read. SK gets one GPWebpay option; every other country gets
        /// MonoPay followed by LiqPay. Each description string is also what ButtonNext_Clicked
        /// compares against when it picks the provider.
        /// </summary>
        public List<PayOption> ListPayOption
        {
            get
            {
                symbolApple = '\uF8FF';
                List<PayOption> list;
                if (App.CustomerData.Country == CountryEnum.SK.ToString())
                    list = new List<PayOption> {
                       new PayOption (OptionType.WriteCard3, Res.ChargingResource.PayByCard, "GPWebpay")
                        };
                else
                {
                    list = new List<PayOption>();

                    list.Add(new PayOption(OptionType.WriteCard4, Res.ChargingResource.PayByCard, "MonoPay"));
                    list.Add(new PayOption(OptionType.WriteCard, Res.ChargingResource.PayByCard, "LiqPay"));
                }
                return list;
            }
        }

        /// <summary>
        /// Maps a PayOption to a carousel item in one of three shapes. A Card option shows the
        /// saved card, or the add-another-card entry with an empty number. AppleToPay and
        /// BonusAccount show a currency symbol and no image. Any other option type shows its
        /// description and an image resource keyed by the option's name.
        /// </summary>
        private void CreatePayCard(PayOption payItem)
        {
            char cEuro = '€';
            char cGrivna = '₴';
            if (payItem.Option.GetType() == typeof(Card))
            {
                Card card = (Card)payItem.Option;
                CardsInfo.Add(new CardsModelCarousel()
                {
                    AboutCard = card.SecureCardNumber == Res.MapResource.AddAnotherCard ? card.AboutCard : Res.BankCardsResource.BankCard,
                    SecureCardNumber = card.SecureCardNumber == Res.MapResource.AddAnotherCard ? string.Empty : card.SecureCardNumber,
                    SvgSourceImage = (string)Xamarin.Forms.Application.Current.Resources[card.CardType],
                    IsVisibleDescription = false,
                    IsVisibleDescriptionNumber = true,
                    IsVisibleSvg = true,
                    CardDescription = card.SecureCardNumber,
                });
                return;
            }
            // For these two types, the euro sign is used in SK; other countries show the hryvnia
            // sign followed by the option's description.
            if ((OptionType)payItem.Option == OptionType.AppleToPay || (OptionType)payItem.Option == OptionType.BonusAccount)
            {
                CardsInfo.Add(new CardsModelCarousel()
                {
                    AboutCard = payItem.OptionName,
                    SecureCardNumber = App.CustomerData.Country == CountryEnum.SK.ToString() ? cEuro.ToString() :
                     $"{cGrivna} {payItem.OptionDescription}",
                    SvgSourceImage = string.Empty,
                    IsVisibleDescription = true,
                    IsVisibleSvg = false,
                });
                return;
            }
            // other types
            CardsInfo.Add(new CardsModelCarousel()
            {
                AboutCard = payItem.OptionName,
                SecureCardNumber = payItem.OptionDescription,
                SvgSourceImage = (string)Xamarin.Forms.Application.Current.Resources[payItem.Option.ToString()],
                IsVisibleDescription = false,
                IsVisibleSvg = true
            });
        }

        private async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            // The add item opens the card editor instead of starting a payment, matching the
            // button text set in FramePayment_CurrentItemChanged.
            if (currentItem.AboutCard == Res.MenuResource.Add)
            {
                await App.PushAsync(new CardsEditPage());
                return;
            }
            var ApplePay = $"{symbolApple}Pay";
            var strAmount = EntryMoney.Text?.Replace(',', separatorDouble);
            double amount;
            AddFundData result;

            // The amount is parsed with the invariant culture after commas are replaced, matching
            // the separator the entry enforces. An empty or unparseable amount falls through to
            // the toast at the end.
            if (!string.IsNullOrWhiteSpace(strAmount) && double.TryParse(strAmount, NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
            {
                Card card = new Card { AboutCard = currentItem.AboutCard, Number = currentItem.SecureCardNumber };
                // Provider branches are chosen by comparing the card's SecureCardNumber with the
                // description strings used in ListPayOption.
                if (card.SecureCardNumber == "GPWebpay")
                {
                    try
                    {
                        // Requests a GPWebpay top-up to the "Main" account and opens the returned
                        // PaymentString as a URI. A failure in the request or in building the Uri
                        // is only tracked.
                        Device.OpenUri(new Uri((await App.RunTaskWithDelay(App.DataManager.AddFunds(App.CustomerData.Id, amount, null, PaymentServiceEnum.GPWebpay.ToString(), "Main")
                            , Navigation)).PaymentString));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else if (card.SecureCardNumber == "MonoPay")
                {
                    try
                    {
                        Device.OpenUri(new Uri((await App.RunTaskWithDelay(App.DataManager.AddFunds(App.CustomerData.Id, amount, null, PaymentServiceEnum.MonoPay.ToString(), "Main")
                            , Navigation)).PaymentString));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else if (card.SecureCardNumber == "Apple Pay")
                {
                    // The handler removes itself in RedirectTo3dSecure, so each authorization adds
                    // exactly one subscription that is used at most once.
                    applePayAuthorizer.RedirectTo += RedirectTo3dSecure;
                    applePayAuthorizer.AuthorizePayment(strAmount, false);
                }
                else
                {
                    // Every remaining option, LiqPay included, requests a LiqPay top-up with a
                    // redirect URL. Nothing further happens when PaymentString comes back empty.
                    result = await App.RunTaskWithDelay(App.DataManager.AddFunds(App.CustomerData.Id, amount, "https://payments.example/web/LiqPayMobileRedir", "LiqPay", "Main"), Navigation);

                    if (!string.IsNullOrWhiteSpace(result.PaymentString))
                    {
                        // For a bank card, the masked number becomes the option name; otherwise
                        // the item's title does. The choice is stored as JSON under the "card"
                        // preference key.
                        PayOption pay = null;
                        if (currentItem.AboutCard == Res.BankCardsResource.BankCard)
                        {
                            pay = new PayOption(option: null, optionName: currentItem.SecureCardNumber, optionDescription: "CARD");
                        }
                        else
                        {
                            pay = new PayOption(option: null, optionName: currentItem.AboutCard, optionDescription: "CARD");
                        }
                        var objectJson = JsonConvert.SerializeObject(pay);
                        Preferences.Set("card", objectJson);
                        if (card.AboutCard == Res.MenuResource.Add)
                        {
                            await App.PushAsync(new CardsEditPage());
                        }
                        else
                        if (card.SecureCardNumber == "LiqPay")
                        {
                            try
                            {
                                Device.OpenUri(new Uri(BillingManager.GetPayLink(result.PaymentString)));
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }
                        }
                        else
                        {
                            // The JSON round trip produces a separate list typed as
                            // LanreDex.Models.Card from App.Cards.
                            List<LanreDex.Models.Card> cards = JsonConvert.DeserializeObject<List<LanreDex.Models.Card>>(JsonConvert.SerializeObject(App.Cards));
                            // Looks up the saved card whose masked number matches, and hands it
                            // together with PaymentString to the confirmation page as an add-funds
                            // payment.
                            await App.PushAsync(new PayConfirmView(cards.Find(item => item.SecureCardNumber == card.Number), result.PaymentString, PayConfirmView.PaymentType.AddFunds, 0, true));
                        }
                    }
                }
            }
            else
            {
                Toast.ToastShort(Navigation, Res.BankCardsResource.DesiredAmount);
            }
        }
        /// <summary>
        /// Raised by the Apple Pay authorizer with a redirect address. It unsubscribes first so a
        /// later authorization does not reach this handler twice, then opens the address.
        /// </summary>
        private void RedirectTo3dSecure(string redirectTo)
        {
            applePayAuthorizer.RedirectTo -= RedirectTo3dSecure;
            try
            {
                Device.OpenUri(new Uri(redirectTo));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.WriteLine("Error :" + ex.Message);
            }
        }

        private void FramePayment_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // The as-cast leaves currentItem null when the new item is not a CardsModelCarousel,
            // and the button text is left unchanged in that case.
            currentItem = e.CurrentItem as CardsModelCarousel;
            if (currentItem != null)
            {
                if (currentItem.AboutCard == Res.MenuResource.Add)
                {
                    ButtonNext.Text = Res.BankCardsResource.AddCard;
                    return;
                }
                ButtonNext.Text = Res.BankCardsResource.TopUp;
            }
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Works on a JSON copy so RemoveAll does not change App.ChargingSessions. Finished
            // sessions that have an idle tariff but never entered idle are dropped.
            var sessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            sessions.RemoveAll(s => (s.IdleTariffId != null && s.IdleStartDate == null && 
                       s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
            // With exactly one remaining session, the page opens that session directly; with none
            // or several, it opens the sessions list through the main menu.
            if (sessions.Count == 1)
            {
                // Takes the same session from the live collection using the negated filter, so the
                // pages receive the original object rather than the copy.
                var item = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId != null && s.IdleStartDate == null &&
                       s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                ChargingSessionStatusEnum status;
                // If the status string does not parse, status keeps the enum's default value, and
                // the switch routes on that value.
                Enum.TryParse(item?.Status, out status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(item, false));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(item));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(item, false));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }

        private void FramePayment_PositionChanged(object sender, PositionChangedEventArgs e)
        {
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Every scroll ends the refresh indicator, whatever the state of a running refresh.
            refreshView.IsRefreshing = false;
        }

        private async void refreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // Returns early when App.IsClickDelayed(3000) reports true, so repeated
                // pull-to-refresh gestures do not start another request.
                if (App.IsClickDelayed(3000))
                    return;
               
                var result = await App.DataManager.GetCustomerDataLongPolling(App.CustomerData.Id);
                // A null result leaves App.CustomerData unchanged. Otherwise the new customer data
                // replaces it, and the balance labels are rebound when accounts are present.
                if (result != null)
                {
                    App.CustomerData = result;
                    if (App.CustomerData?.Accounts != null)
                    {
                        LabelMainTotalAmount.BindingContext = App.MainAcc;
                        LabelMainTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                        LabelBonusTotalAmount.BindingContext = App.BonusAcc;
                        LabelBonusTotalAmountCurr.Text = ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                    }
                }
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

    }
}
