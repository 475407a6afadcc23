/*
 * Starts a charging session or a reservation from the charging-mode page, or sends the user to the
 * card editor or top-up page instead. The method reads and changes page state it shares with the
 * rest of the partial class: the selected list item, currentTariff, selectedPort, the hour and
 * minute fields, cost and the reservation flags. Control runs in stages. It restores a repeated
 * session, validates the entered kilowatts or time, picks a pay option and payment service (with
 * balance dialogs), and checks the tariff currency. It then either calls the backend start and
 * opens a confirm, payment or progress page, or hands the amount to applePayAuthorizer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Plugin.Connectivity;
using LanreDex.Helpers;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Services;
using LanreDex.Models;

namespace LanreDex.Views
{
    public partial class ChargingModeView : ContentPage
    {
        /// <summary>
        /// Starts a charging session or a reservation on the selected port, or sends the user
        /// elsewhere (card editor, top-up page) when the start cannot go ahead. Returns false on
        /// every early exit. Returns true once the start flow has been handed off to a progress
        /// page or to the Apple/Google Pay authorizer. The order matters: the previous session is
        /// restored first, then the input is validated, then the payment service is chosen, then
        /// the currency is checked, and only then is the backend start call made.
        /// </summary>
        /// <param name="lastSession">A past session to repeat (its amount, mode, tariff and payment); null starts from the choices on screen.</param>
        public async Task<bool> StartCharging(Models.ChargingSession lastSession = null)
        {
            // The add-card entry in the list is not a payment method, so the card editor is opened
            // and the method stops before any page state is touched.
            if (currentItem?.AboutCard == Res.MenuResource.Add)
            {
                await App.PushAsync(new CardsEditPage(null, null));
                return false;
            }

            // When an existing reservation is being replaced by a charge, the reservation is
            // reloaded by id before StopReservation runs on a worker thread. The reload uses a
            // null navigation argument, the same as the backend start calls further down.
            if (isCancelReservAndStartCharging == true)
            {
                reservSession = await App.RunTaskWithDelay(
                    App.DataManager.GetChargingSession(reservSession.Id),
                    null,
                    15000,
                    "",
                    new System.Threading.CancellationToken());

                await Task.Run(StopReservation);

                // The guard keeps App.EndShowedChargingSessions free of duplicate ids when this
                // path runs more than once for the same reservation.
                if (!App.EndShowedChargingSessions.Contains(reservSession.Id))
                    App.EndShowedChargingSessions.Add(reservSession.Id);
            }

            // Repeating a past session writes straight into the entry fields and into the shared
            // currentTariff and selectedPort objects. The screen therefore shows the old session's
            // values even if a later check stops the start.
            if (lastSession != null)
            {
                if (lastSession.PlannedKwString != null)
                {
                    double tmpKw = 0;
                    // Only a decimal point is allowed, in en-US format, so "22.5" parses to 22.5
                    // and is rounded away from zero to 23, and "22.49" becomes 22. Text with a
                    // sign, a thousands separator or spaces fails the parse and leaves 0. That 0
                    // is rejected by the kilowatt check below when the mode is Kilowatt.
                    Double.TryParse(lastSession.PlannedKwString, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out tmpKw);
                    int tmpInt = (int)Math.Round(tmpKw, MidpointRounding.AwayFromZero);
                    EntryKW.Text = tmpInt.ToString();
                }
                if (lastSession.PassedTimeStr != null)
                {
                    // The stored elapsed-time string is split by the page's helpers into a minutes
                    // part and an hours part. Those parts feed the minute-mode check below.
                    EntryMinutes.Text = ParseMinuteString(lastSession.PassedTimeStr);
                    EntryHours.Text = ParseHoursString(lastSession.PassedTimeStr);
                }
                chargingMode = (ChargingMode)lastSession.Mode;
                currentTariff.PaymentReqired = lastSession.PaymentReqired;
                currentTariff.Description = lastSession.TariffDescription;
                selectedPort.Id = (long)lastSession.PortId;
                currentTariff.Currency = lastSession.Tariff.Currency;
                currentTariff.Price = lastSession.Tariff.Price;
            }

            // Rapid repeat taps return false here, but only after any repeated session has already
            // been written into the page fields above.
            if (App.IsClickDelayed(500))
                return false;
            // A letter anywhere in the kW text rejects it, even if the digits around it would
            // otherwise parse.
            bool anyLetter = false;
            if (EntryKW.Text != null)
            {
                string text = EntryKW.Text;
                anyLetter = text.Any(c => Char.IsLetter(c));
            }
            // A valid kW entry must parse as a 16-bit integer other than zero. "22.5" fails
            // because Int16 parsing takes no decimals, and "40000" fails because it exceeds 32767.
            // Restored values pass because they were rounded to whole numbers above.
            if (chargingMode == ChargingMode.Kilowatt && (String.IsNullOrWhiteSpace(EntryKW.Text) || anyLetter || !Int16.TryParse(EntryKW.Text, out short kwValue) || kwValue == 0))
            {
                Toast.ToastShort(Navigation, Res.ChargingResource.KwNotSpecified);
                return false;
            }

            if (chargingMode == ChargingMode.Minute)
            {
                // An empty entry leaves curM or curH at whatever value the field already held.
                // Non-numeric text makes Convert.ToInt32 throw out of this method.
                if (!String.IsNullOrEmpty(EntryMinutes.Text))
                    curM = Convert.ToInt32(EntryMinutes.Text);
                if (!String.IsNullOrEmpty(EntryHours.Text))
                    curH = Convert.ToInt32(EntryHours.Text);
                // Both parts must not be zero: 0 h 0 min is rejected, while 0 h 15 min or 1 h 0
                // min goes on.
                if (curM == 0 && curH == 0)
                {
                    Toast.ToastShort(Navigation, Res.ChargingResource.MinutesNotSpecified);
                    return false;
                }
            }

            // These defaults apply whenever no branch below reassigns them. For example, a
            // logged-in user on a free tariff keeps LiqPay until the free-tariff step switches it
            // to Account.
            OptionType selectedType = OptionType.WriteCard;
            int paymParagrah = 0;
            Card card = null;
            PayOption selectedCard = null;
            PaymentServiceEnum paymentService = PaymentServiceEnum.LiqPay;

            // Only a logged-in user on a paid tariff gets option selection and balance checks.
            // Guests and free tariffs go to the else branch.
            if (currentTariff.PaymentReqired == true && App.DataManager.IsLoggedIn)
            {
                // The first run of digits in the tariff description becomes the minimum amount for
                // a partial charge. For "Min 50 UAH" the result is 50, and a description without
                // digits leaves 0.
                string tmpstr = Regex.Match(currentTariff.Description ?? "", @"\d+").Value;
                Int32.TryParse(tmpstr, out paymParagrah);

                // The payment service name saved on the past session is mapped back to a list
                // option type. Any name not listed here keeps MainAccount.
                if (lastSession != null)
                {
                    selectedType = OptionType.MainAccount;
                    if (lastSession.PaymentService == PaymentServiceEnum.Account.ToString())
                        selectedType = OptionType.MainAccount;
                    else if (lastSession.PaymentService == PaymentServiceEnum.AccountBonus.ToString())
                        selectedType = OptionType.BonusAccount;
                    else if (lastSession.PaymentService == PaymentServiceEnum.LiqPayApple.ToString())
                        selectedType = OptionType.WriteCard2;
                    else if (lastSession.PaymentService == PaymentServiceEnum.LiqPay.ToString())
                        selectedType = OptionType.WriteCard;
                    else if (lastSession.PaymentService == PaymentServiceEnum.MonoPay.ToString())
                        selectedType = OptionType.WriteCard4;
                    else if (lastSession.PaymentService == PaymentServiceEnum.GPWebpay.ToString())
                        selectedType = OptionType.GPWebpay;
                    

                    int count = 0;
                    // Card entries are skipped, and the last non-card option whose OptionType
                    // equals the mapped type becomes the selection. When none matches,
                    // selectedCard stays null.
                    foreach (var item in ListPayOption)
                    {
                        if (item.Option.GetType() == typeof(Card))
                            count++;
                        else
                        {
                            if ((OptionType)item.Option == selectedType)
                                selectedCard = item;
                            count++;
                        }
                    }
                }

                // Without a past session, the option is found from the current list item, first by
                // matching its secure card number against the option names.
                if(lastSession == null && currentItem != null)
                {
                    try
                    {
                        selectedCard = ListPayOption.Find(item => item.OptionName == currentItem.SecureCardNumber);
                       
                        if (selectedCard == null)
                        {
                            // The fallback matches on the item's AboutCard text. When several
                            // options share that text, the option description picks among them by
                            // secure card number.
                            var secureCard = ListPayOption.FindAll(item => item.OptionName == currentItem.AboutCard);
                            // A count of fewer than 2 includes zero matches. Indexing the empty
                            // list then throws, the catch below records it, and selectedCard stays
                            // null.
                            if (secureCard.Count < 2)
                                selectedCard = secureCard[0];
                            else
                                selectedCard = secureCard.Find(item => item.OptionDescription == currentItem.SecureCardNumber);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup failures are reported to App Center and do not stop the start.
                        // The method goes on with whatever selectedCard holds.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }

                if (selectedCard != null)
                {
                    // The chosen option is stored as JSON under the "card" preference key each
                    // time a start gets this far with a selection.
                    var serializedObject = JsonConvert.SerializeObject(selectedCard);
                    Preferences.Set("card", serializedObject);

                    // Option holds either a Card or a boxed OptionType, so the runtime type
                    // decides which branch handles it.
                    if (selectedCard.Option.GetType() == typeof(Card))
                    {
                        // A negative main balance blocks paying by card. Answering yes opens the
                        // top-up page, and both answers return false.
                        if (App.MainAcc?.AvailableAmount < 0)
                        {
                            var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                            if (isAnswer)
                            {
                                App.isNeedUpdateCard = true;
                                await Navigation.PushAsync(new RefillPage(false));
                            }
                            return false;
                        }

                        // The card is kept so that a LiqPay start can hand it to PayConfirmView
                        // after the backend call.
                        card = (Card)selectedCard.Option;
                    }
                    else
                    {
                        if ((OptionType)selectedCard.Option == OptionType.AddCard)
                        {
                            await Navigation.PushAsync(new CardsEditPage(null, null));
                            return false;
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.MainAccount)
                        {
                            // A missing main account, a null balance or a zero balance is treated
                            // as no funds. Yes opens top-up, No closes popups, and both return
                            // false.
                            if (App.MainAcc == null || App.MainAcc?.AvailableAmount == null || App.MainAcc?.AvailableAmount == 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! " + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                else
                                    await Navigation.PopAllPopups(true);
                                return false;
                            }
                            else if (App.MainAcc?.AvailableAmount < cost && App.CustomerData.DefaultCurrency == currentTariff.Currency)
                            {
                                if (isReserv)
                                {
                                    // The platform alert returns the text of the tapped button, so
                                    // the result is compared with the resource strings. Any other
                                    // result, including the literal "Cancel", closes popups and
                                    // stops.
                                    var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                    if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                    {
                                        // Choosing to charge the rest goes on only if the main
                                        // balance reaches the minimum taken from the tariff
                                        // description. For example, with balance 30 and minimum 50
                                        // a toast names the minimum and the start stops, while
                                        // balance 60 passes and the method continues.
                                        if (App.MainAcc?.AvailableAmount < paymParagrah)
                                        {
                                            // The currency shown in the toast is parsed from the
                                            // tariff's currency code. It falls back to UAH when
                                            // the code does not parse.
                                            Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else if (isAnswer == Res.ChargingResource.TopUp)
                                    {
                                        App.isNeedUpdateCard = true;
                                        await Navigation.PushAsync(new RefillPage(false));
                                        return false;
                                    }
                                    else
                                    {
                                        await Navigation.PopAllPopups(true);
                                        return false;
                                    }
                                }
                                else
                                {
                                    var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                    if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                    {
                                        if (App.MainAcc?.AvailableAmount < paymParagrah)
                                        {
                                            Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else if (isAnswer == Res.ChargingResource.TopUp)
                                    {
                                        App.isNeedUpdateCard = true;
                                        await Navigation.PushAsync(new RefillPage(false));
                                        return false;
                                    }
                                    else
                                    {
                                        await Navigation.PopAllPopups(true);
                                        return false;
                                    }
                                }
                            }
                            else if (App.CustomerData.DefaultCurrency != currentTariff.Currency)
                            {
                                // The cast to double happens after the null-conditional access, so
                                // the value must be present. The zero and null checks above ensure
                                // that on this path.
                                var balanceInTariffCurrency = await App.RunTaskWithDelay(
                                        App.DataManager.ConvertCurrency(App.CustomerData.DefaultCurrency, currentTariff.Currency, (double)App.MainAcc?.AvailableAmount, false),
                                        Navigation,
                                        15000,
                                        "",
                                        new System.Threading.CancellationToken());
                                // Only the converted amount is compared with cost. The same
                                // three-button dialog as in the same-currency case follows.
                                if (balanceInTariffCurrency < cost)
                                {
                                    if (isReserv)
                                    {
                                        var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                        if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                        {
                                            if (App.MainAcc?.AvailableAmount < paymParagrah)
                                            {
                                                Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                                await Navigation.PopAllPopups(true);
                                                return false;
                                            }
                                        }
                                        else if (isAnswer == Res.ChargingResource.TopUp)
                                        {
                                            App.isNeedUpdateCard = true;
                                            await Navigation.PushAsync(new RefillPage(false));
                                            return false;
                                        }
                                        else
                                        {
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                        if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                        {
                                            if (App.MainAcc?.AvailableAmount < paymParagrah)
                                            {
                                                Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                                await Navigation.PopAllPopups(true);
                                                return false;
                                            }
                                        }
                                        else if (isAnswer == Res.ChargingResource.TopUp)
                                        {
                                            App.isNeedUpdateCard = true;
                                            await Navigation.PushAsync(new RefillPage(false));
                                            return false;
                                        }
                                        else
                                        {
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.BonusAccount)
                        {
                            // For the bonus account, a missing, null or zero balance only shows an
                            // alert with a single Back button and then stops.
                            if (App.BonusAcc == null || App.BonusAcc?.AvailableAmount == null || App.BonusAcc?.AvailableAmount == 0)
                            {
                                await DisplayAlert(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds, Res.ChargingResource.Back);
                                await Navigation.PopAllPopups(true);
                                return false;
                            }
                            else if (App.BonusAcc?.AvailableAmount < cost && App.CustomerData.DefaultCurrency == currentTariff.Currency)
                            {
                                if (isReserv)
                                {
                                    var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                    if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                    {
                                        if (App.MainAcc?.AvailableAmount < paymParagrah)
                                        {
                                            Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else if (isAnswer == Res.ChargingResource.TopUp)
                                    {
                                        App.isNeedUpdateCard = true;
                                        await Navigation.PushAsync(new RefillPage(false));
                                        return false;
                                    }
                                    else
                                    {
                                        await Navigation.PopAllPopups(true);
                                        return false;
                                    }
                                }
                                else
                                {
                                    var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                    if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                    {
                                        if (App.MainAcc?.AvailableAmount < paymParagrah)
                                        {
                                            Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else if (isAnswer == Res.ChargingResource.TopUp)
                                    {
                                        App.isNeedUpdateCard = true;
                                        await Navigation.PushAsync(new RefillPage(false));
                                        return false;
                                    }
                                    else
                                    {
                                        await Navigation.PopAllPopups(true);
                                        return false;
                                    }
                                }
                            }
                            else if (App.CustomerData.DefaultCurrency != currentTariff.Currency)
                            {
                                // The bonus balance is converted from the customer's default
                                // currency into the tariff currency before the comparison below.
                                var balanceInTariffCurrency = await App.RunTaskWithDelay(
                                        App.DataManager.ConvertCurrency(App.CustomerData.DefaultCurrency, currentTariff.Currency, (double)App.BonusAcc?.AvailableAmount, false),
                                        Navigation,
                                        15000,
                                        "",
                                        new System.Threading.CancellationToken());
                                if (balanceInTariffCurrency < cost)
                                {
                                    if (isReserv)
                                    {
                                        var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                        if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                        {
                                            if (App.MainAcc?.AvailableAmount < paymParagrah)
                                            {
                                                Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                                await Navigation.PopAllPopups(true);
                                                return false;
                                            }
                                        }
                                        else if (isAnswer == Res.ChargingResource.TopUp)
                                        {
                                            App.isNeedUpdateCard = true;
                                            await Navigation.PushAsync(new RefillPage(false));
                                            return false;
                                        }
                                        else
                                        {
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        var isAnswer = await Xamarin.Forms.DependencyService.Get<IAlert>().Display(Res.ChargingResource.Warning + "!", Res.ChargingResource.InsufficientFunds + "! ", Res.ChargingResource.ChargeRestAmount, Res.ChargingResource.TopUp, "Cancel");
                                        if (isAnswer == Res.ChargingResource.ChargeRestAmount)
                                        {
                                            if (App.MainAcc?.AvailableAmount < paymParagrah)
                                            {
                                                Toast.ToastShort(Navigation, Res.ChargingResource.MinimumEmountOfMoneyForSession + " " + paymParagrah.ToString() + " " + App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage));
                                                await Navigation.PopAllPopups(true);
                                                return false;
                                            }
                                        }
                                        else if (isAnswer == Res.ChargingResource.TopUp)
                                        {
                                            App.isNeedUpdateCard = true;
                                            await Navigation.PushAsync(new RefillPage(false));
                                            return false;
                                        }
                                        else
                                        {
                                            await Navigation.PopAllPopups(true);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }

                        // After the balance checks pass, the option type is mapped to the service
                        // sent to the backend. The main account needs no further check here.
                        if ((OptionType)selectedCard.Option == OptionType.MainAccount)
                        {
                            paymentService = PaymentServiceEnum.Account;
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.BonusAccount)
                        {
                            // Bonus, wallet, GPWebpay, MonoPay and LiqPay options are all blocked
                            // by a negative main balance. Each one shows the same top-up question
                            // and returns false.
                            if (App.MainAcc?.AvailableAmount < 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                return false;
                            }
                            paymentService = PaymentServiceEnum.AccountBonus;
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.WriteCard2)
                        {
                            if (App.MainAcc?.AvailableAmount < 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                return false;
                            }
                            // One option type covers both device wallets. Android sends
                            // LiqPayGoogle, which goes through the backend start below, and every
                            // other platform sends LiqPayApple, which goes to the authorizer at
                            // the end.
                            if (Device.RuntimePlatform == Device.Android)
                                paymentService = PaymentServiceEnum.LiqPayGoogle;
                            else
                                paymentService = PaymentServiceEnum.LiqPayApple;
                            Console.WriteLine("paymentService: " + paymentService);
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.GPWebpay)
                        {
                            if (App.MainAcc?.AvailableAmount < 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                return false;
                            }
                            paymentService = PaymentServiceEnum.GPWebpay;
                            Console.WriteLine("paymentService: " + paymentService);
                        }
                        else if ((OptionType)selectedCard.Option == OptionType.WriteCard4)
                        {
                            if (App.MainAcc?.AvailableAmount < 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                return false;
                            }
                            paymentService = PaymentServiceEnum.MonoPay;
                            Console.WriteLine("paymentService: " + paymentService);
                        }
                        else
                        {
                            // WriteCard and any option type not handled above end up on LiqPay.
                            if (App.MainAcc?.AvailableAmount < 0)
                            {
                                var isAnswer = await DisplayAlert(Res.ChargingResource.Warning, Res.ChargingResource.CheckNegaiveBalance + "\n" + Res.ChargingResource.TopUp + "?", Res.ChargingResource.Yes, Res.ChargingResource.No);
                                if (isAnswer)
                                {
                                    App.isNeedUpdateCard = true;
                                    await Navigation.PushAsync(new RefillPage(false));
                                }
                                return false;
                            }
                            paymentService = PaymentServiceEnum.LiqPay;
                        }
                    }
                }
            }
            else
            {
                // Guests skip all balance checks. Only the option lookup decides between MonoPay
                // and LiqPay.
                if (!App.DataManager.IsLoggedIn)
                {
                    if (currentItem != null)
                    {
                        try
                        {
                            selectedCard = ListPayOption.Find(item => item.OptionName == currentItem.SecureCardNumber);
                            
                            if (selectedCard == null)
                            {
                                var secureCard = ListPayOption.FindAll(item => item.OptionName == currentItem.AboutCard);
                                if (secureCard.Count < 2)
                                    selectedCard = secureCard[0];
                                else
                                    selectedCard = secureCard.Find(item => item.OptionDescription == currentItem.SecureCardNumber);
                            }
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }
                    }

                    // When the lookup above found no option, LiqPay is used.
                    if (selectedCard != null && (OptionType)selectedCard.Option == OptionType.WriteCard4)
                    {
                        paymentService = PaymentServiceEnum.MonoPay;
                        Console.WriteLine("paymentService: " + paymentService);
                    }
                    else
                        paymentService = PaymentServiceEnum.LiqPay;
                }
            }
            // A station whose pay type is GPWebpay overrides whatever service was chosen above,
            // for guests and logged-in users alike.
            if (stationPayType == PaymentServiceEnum.GPWebpay.ToString())
                paymentService = PaymentServiceEnum.GPWebpay;


            // From here on, each return first calls PopAllPopups so the activity popup does not
            // stay on screen.
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());

            // The login state is captured before the backend call, and it later decides whether
            // guest credentials and session updates are set up.
            bool isAuthorize = !App.DataManager.IsLoggedIn;

            Norrivio.Chargers.BackendCommon.CarData chosenCar;
            // Index 0 of the car picker means no car, and index n maps to Cars[n - 1]. For
            // example, index 2 selects Cars[1].
            if (PickerChangeCar.SelectedIndex == 0)
                chosenCar = null;
            else
                chosenCar = App.CustomerData.Cars[PickerChangeCar.SelectedIndex - 1];
            // A repeated session always uses its own car, replacing the picker choice.
            if (lastSession != null)
                chosenCar = lastSession.Car;

            double tmpdouble = 0;
            // A tariff that needs no payment is priced at 0 whatever its Price holds.
            if (currentTariff.PaymentReqired == false)
            {
                tmpdouble = 0;
            }
            else
            {
                tmpdouble = (double)currentTariff.Price;
            }
            // With a zero price, LiqPay and LiqPayApple are turned into Account, so a free start
            // never reaches the card or wallet flows, and the price label switches to the free
            // text.
            if(tmpdouble == 0)
            {
                if(paymentService == PaymentServiceEnum.LiqPay || paymentService == PaymentServiceEnum.LiqPayApple)
                {
                    paymentService = PaymentServiceEnum.Account;
                }
                LabelPayment.IsVisible = false;
                LabelPrice.Text = Res.ChargingResource.Free;
            }
            
            StartChargingSessionData chargingData;
            // Every service except LiqPayApple starts through the backend here, including
            // LiqPayGoogle.
            if (paymentService != PaymentServiceEnum.LiqPayApple)
            {
                // Reservations check the reservation tariff's currency and charges check the port
                // tariff's currency. Stripe needs EUR, and other services need UAH unless they
                // draw on the main or bonus account.
                if (isReserv)
                {
                    if(paymentService == PaymentServiceEnum.Stripe && selectedPort.ReservationTariff.Currency != CurrencyEnum.EUR.ToString())
                    {
                        Toast.ToastShort(Navigation, Resource.TextPaymentError);
                        await Navigation.PopAllPopups(true);
                        return false;
                    }
                    else if (paymentService != PaymentServiceEnum.Stripe && selectedPort.ReservationTariff.Currency != CurrencyEnum.UAH.ToString() && paymentService != PaymentServiceEnum.Account && paymentService != PaymentServiceEnum.AccountBonus)
                    {
                        Toast.ToastShort(Navigation, Resource.TextPaymentError);
                        await Navigation.PopAllPopups(true);
                        return false;
                    }
                }
                else
                {
                    if(paymentService == PaymentServiceEnum.Stripe && selectedPort.Tariff.Currency != CurrencyEnum.EUR.ToString())
                    {
                        Toast.ToastShort(Navigation, Resource.TextPaymentError);
                        await Navigation.PopAllPopups(true);
                        return false;
                    }
                    else if(paymentService != PaymentServiceEnum.Stripe && selectedPort.Tariff.Currency != CurrencyEnum.UAH.ToString() && paymentService != PaymentServiceEnum.Account && paymentService != PaymentServiceEnum.AccountBonus)
                    {
                        Toast.ToastShort(Navigation, Resource.TextPaymentError);
                        await Navigation.PopAllPopups(true);
                        return false;
                    }
                }
                // The backend call takes three amount arguments in order: reservation seconds,
                // charging seconds and kilowatts. Each mode fills at most one of them.
                switch (chargingMode)
                {
                    case ChargingMode.Kilowatt:
                        // Kilowatt mode sends the validated kW entry as an integer, for example
                        // "40" becomes 40.
                        chargingData = await App.RunTaskWithDelay(
                        App.DataManager.StartChargingSession(selectedPort.Id,
                            FrontEndEnum.Xamarin,
                            DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                            "https://chargers.example/web/LiqPayMobileRedir",
                            App.CustomerData.Id,
                            chosenCar?.Id,
                            null,
                            null,
                            Convert.ToInt32(EntryKW.Text),
                            paymentService,
                            App.DeviceToken,
                            null),
                            null,
                            15000,
                            "",
                            new System.Threading.CancellationToken());
                        break;
                    case ChargingMode.Minute:
                        // Time is sent in seconds, so 1 h 30 min becomes 3600 + 1800 = 5400. A
                        // reservation puts it in the first amount slot and a charge puts it in the
                        // second.
                        if (isReserv)
                        {
                            chargingData = await App.RunTaskWithDelay(
                            App.DataManager.StartChargingSession(selectedPort.Id,
                                FrontEndEnum.Xamarin,
                                DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                                "https://chargers.example/web/LiqPayMobileRedir",
                                App.CustomerData.Id,
                                chosenCar?.Id,
                                curH * 3600 + curM * 60,
                                null,
                                null,
                                paymentService,
                                App.DeviceToken,
                                null),
                                null,
                                15000,
                                "",
                                new System.Threading.CancellationToken());
                        }
                        else
                        {
                            chargingData = await App.RunTaskWithDelay(
                            App.DataManager.StartChargingSession(selectedPort.Id,
                                FrontEndEnum.Xamarin,
                                DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                                "https://chargers.example/web/LiqPayMobileRedir",
                                App.CustomerData.Id,
                                chosenCar?.Id,
                                null,
                                curH * 3600 + curM * 60,
                                null,
                                paymentService,
                                App.DeviceToken,
                                null),
                                null,
                                15000,
                                "",
                                new System.Threading.CancellationToken());
                        }
                        // The hour and minute fields are cleared only after a minute-mode call, so
                        // the next minute start reads fresh entries.
                        curM = 0;
                        curH = 0;
                        break;
                    default:
                        // Other modes send no time. With a car chosen, its battery capacity goes
                        // in the kilowatt slot, and without a car all three amounts are null.
                        if (chosenCar == null)
                        {
                            chargingData = await App.RunTaskWithDelay(
                            App.DataManager.StartChargingSession(selectedPort.Id,
                                FrontEndEnum.Xamarin,
                                DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                                "https://chargers.example/web/LiqPayMobileRedir",
                                App.CustomerData.Id,
                                chosenCar?.Id,
                                null,
                                null,
                                null,
                                paymentService,
                                App.DeviceToken,
                                null),
                                null,
                                15000,
                                "",
                                new System.Threading.CancellationToken());
                        }
                        else
                        {
                            chargingData = await App.RunTaskWithDelay(
                            App.DataManager.StartChargingSession(selectedPort.Id,
                                FrontEndEnum.Xamarin,
                                DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                                "https://chargers.example/web/LiqPayMobileRedir",
                                App.CustomerData.Id,
                                chosenCar?.Id,
                                null,
                                null,
                                Convert.ToInt32(chosenCar.BatteryCapacity),
                                paymentService,
                                App.DeviceToken,
                                null),
                                null,
                                15000,
                                "",
                                new System.Threading.CancellationToken());
                        }
                        break;
                }

                if (isAuthorize)
                {
                    // After a guest start, session updates are started and the DataManager cookies
                    // are saved as guest credentials.
                    App.RunUpdateChargingSessionsTask();
                    DependencyService.Get<ICredentialsManager>()?.SaveGuestCredentials(App.DataManager.Cookies);
                }

                // если вернулось 0 - сессия зарядки не стартовала мб из за неполадок на станции или бэка
                if (chargingData.ChargingSessionId == new StartChargingSessionData().ChargingSessionId && chargingData.PaymentString == new StartChargingSessionData().PaymentString)
                {
                    // A response whose session id and payment string both equal the defaults means
                    // nothing was started. A non-default payment string alone lets the flow
                    // continue.
                    await Navigation.PopAllPopups(true);
                    return false;
                }

                // The new session is loaded by id so the progress pages and the monitor get the
                // full record.
                var chargingSession = await App.RunTaskWithDelay(
                    App.DataManager.GetChargingSession(chargingData.ChargingSessionId),
                    null,
                    15000,
                    "",
                    new System.Threading.CancellationToken());

                // A null session stops with the session-completed toast after the popups are
                // closed.
                if (chargingSession == null)
                {
                    await Navigation.PopAllPopups(true);
                    Toast.ToastShort(Navigation, Res.ChargingResource.SessionCompleted);
                    return false;
                }
                chargingSession.Port = selectedPort;

                // Sessions already queued are not added again, so App.ChargingSessions holds each
                // id once.
                if (App.ChargingSessions.ToList().FindIndex(item => item.Id == chargingSession.Id) == -1)
                    App.ChargingSessions.Enqueue(chargingSession);
                
                // Monitoring runs on a worker thread and is not awaited, so this method goes on to
                // navigation at once.
                Task.Run(() => MonitorChargingSessionAsync(chargingSession)).Forget();

                // A paid LiqPay start with a saved card goes to PayConfirmView with the payment
                // string. Without a card, the payment link opens in the browser and the progress
                // page is shown.
                if (currentTariff.PaymentReqired == true && paymentService == PaymentServiceEnum.LiqPay)  // LiqPay
                {
                    if (card != null)
                    {
                        if (isReserv)
                        {
                            await App.PushAsync(new PayConfirmView(card: card,
                                data: chargingData.PaymentString,
                                paymentType: PayConfirmView.PaymentType.Card,
                                chargingSessionId: chargingSession.Id,
                                isFromRefill: false, isReserv: true));
                        }
                        else
                        {
                            await App.PushAsync(new PayConfirmView(card: card,
                                data: chargingData.PaymentString,
                                paymentType: PayConfirmView.PaymentType.Card,
                                chargingSessionId: chargingSession.Id,
                                isFromRefill: false, isReserv: false));
                        }
                    }
                    else
                    {
                        // An empty payment string skips the browser. The progress or reservation
                        // page opens either way.
                        if (chargingData.PaymentString != "")
                        {
                            Device.OpenUri(new Uri(BillingManager.GetPayLink(chargingData.PaymentString)));
                        }
                        if (isReserv)
                        {
                            await App.PushAsync(new ReservProcessPage(chargingSession, false));
                        }
                        else
                        {
                            await App.PushAsync(new ChargingProcessView(chargingSession, false));
                        }
                    }
                }
                else if (currentTariff.PaymentReqired == true && (paymentService == PaymentServiceEnum.GPWebpay || paymentService == PaymentServiceEnum.MonoPay))
                {
                    if (chargingData.PaymentString != "")
                    {
                        // For GPWebpay and MonoPay the payment string is itself the URL to open.
                        // LiqPay strings go through BillingManager.GetPayLink first.
                        Device.OpenUri(new Uri(chargingData.PaymentString));
                    }
                    if (isReserv)
                    {
                        await App.PushAsync(new ReservProcessPage(chargingSession, false));
                    }
                    else
                    {
                        await App.PushAsync(new ChargingProcessView(chargingSession, false));
                    }
                }
                else
                {
                    // Free starts and account payments need no payment step and go straight to the
                    // reservation or charging progress page.
                    if (isReserv)
                        await App.PushAsync(new ReservProcessPage(chargingSession, false));
                    else
                        await App.PushAsync(new ChargingProcessView(chargingSession, false));
                }
            }

            // The wallet flow does not call the backend start above. It asks for a price estimate
            // and hands it to applePayAuthorizer.
            if (currentTariff.PaymentReqired == true && paymentService == PaymentServiceEnum.LiqPayApple)  // LiqPayApple
            {
                double singlecost;
                if (isReserv)
                {
                    // The reservation estimate is based on the planned seconds and priced as
                    // LiqPay. The result overwrites the page's cost field.
                    singlecost = await App.RunTaskWithDelay(
                    App.DataManager.GetPaymentAmountEstimation(stationPortId: selectedPort.Id,
                        plannedChargingTimeAsSeconds: (int)(curH * 3600 + curM * 60),
                        plannedKwAsInt: null,
                        plannedKwAsDouble: null,
                        paymentServiceName: PaymentServiceEnum.LiqPay),
                    null,
                    15000,
                    "",
                    new System.Threading.CancellationToken());

                    cost = singlecost;

                }
                else
                {
                    // The charge estimate is based on the kW entry, passed as a whole number in
                    // the double parameter.
                    singlecost = await App.RunTaskWithDelay(
                        App.DataManager.GetPaymentAmountEstimation(stationPortId: selectedPort.Id,
                            plannedChargingTimeAsSeconds: null,
                            plannedKwAsInt: null,
                            plannedKwAsDouble: Convert.ToInt32(EntryKW.Text),
                            paymentServiceName: PaymentServiceEnum.LiqPay),
                        null,
                        15000,
                        "",
                        new System.Threading.CancellationToken());

                    cost = singlecost;
                }

                if (isReserv)
                {
                    switch (chargingMode)
                    {
                        case ChargingMode.Kilowatt:
                            // For a reservation, all three modes pass the planned seconds in the
                            // kWt parameter.
                            applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                                chargingMode: chargingMode.ToString(),
                                kWt: (int)(curH * 3600 + curM * 60),
                                paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                                carId: chosenCar?.Id,
                                setPaymentAPI: false,
                                ownerId: App.CustomerData.Id.ToString(),
                                isReserv: true);
                            break;
                        case ChargingMode.Minute:
                            applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                                chargingMode: chargingMode.ToString(),
                                kWt: (int)(curH * 3600 + curM * 60),
                                paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                                carId: chosenCar?.Id,
                                setPaymentAPI: false,
                                ownerId: App.CustomerData.Id.ToString(),
                                isReserv: true);
                            break;
                        case ChargingMode.OpenCharge:
                            applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                                chargingMode: chargingMode.ToString(),
                                kWt: (int)(curH * 3600 + curM * 60),
                                paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                                carId: chosenCar?.Id,
                                setPaymentAPI: false,
                                ownerId: App.CustomerData.Id.ToString(),
                                isReserv: true);
                            break;
                    }

                    // Popups are closed before the payment sheet is shown, so the activity
                    // indicator does not cover it.
                    await Navigation.PopAllPopups(true);

                    // Payment success and 3-D Secure redirects come back through these events. The
                    // session start continues in OnSuccessPayment and RedirectTo3dSecure.
                    applePayAuthorizer.PaymentHandler += OnSuccessPayment;
                    applePayAuthorizer.RedirectTo += RedirectTo3dSecure;

                    // The estimated cost is passed as text, formatted by the current culture's
                    // double ToString.
                    applePayAuthorizer.AuthorizePayment(cost.ToString(), true);
                }
                else
                {
                    if (chargingMode == ChargingMode.Kilowatt)
                    {
                        applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                            chargingMode: chargingMode.ToString(),
                            kWt: Convert.ToInt32(EntryKW.Text),
                            paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                            carId: chosenCar?.Id,
                            setPaymentAPI: false,
                            ownerId: App.CustomerData.Id.ToString(),
                            isReserv: false);
                    }
                    else if (chargingMode == ChargingMode.Minute)
                    {
                        applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                            chargingMode: chargingMode.ToString(),
                            kWt: (int)(curH * 3600 + curM * 60),
                            paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                            carId: chosenCar?.Id,
                            setPaymentAPI: false,
                            ownerId: App.CustomerData.Id.ToString(),
                            isReserv: false);
                    }
                    else if(chargingMode == ChargingMode.OpenCharge)
                    {
                        // OpenCharge without a reservation is sent to the authorizer as a Kilowatt
                        // start using the kW entry.
                        applePayAuthorizer.ParametersInit(portID: selectedPort.Id,
                            chargingMode: ChargingMode.Kilowatt.ToString(),
                            kWt: Convert.ToInt32(EntryKW.Text),
                            paymenstType: PaymentServiceEnum.LiqPayApple.ToString(),
                            carId: chosenCar?.Id,
                            setPaymentAPI: false,
                            ownerId: App.CustomerData.Id.ToString(),
                            isReserv: false);
                    }

                    await Navigation.PopAllPopups(true);
                    
                    applePayAuthorizer.PaymentHandler += OnSuccessPayment;
                    applePayAuthorizer.RedirectTo += RedirectTo3dSecure;

                    applePayAuthorizer.AuthorizePayment(cost.ToString(), true);
                }
            }

            // Both the backend path and the wallet path end here, so true means the start was
            // handed off and not that charging has begun.
            await Navigation.PopAllPopups(true);
            return true;
        }
    }
}
