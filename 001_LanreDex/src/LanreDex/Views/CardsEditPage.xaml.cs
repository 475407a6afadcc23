/*
 * Drives a page for entering a new bank card or editing an existing one. The page also holds a
 * refund-method switch and a badge for active charging sessions. The constructor picks add or edit
 * mode from whether a card is passed, and SetStaticLabels pre-fills the entries in edit mode. Text
 * and focus handlers keep the card number grouped as four blocks of four digits and cap the CVV at
 * three characters. They also call CheckDate, which parses the MM/YY expiry into cusMonth, cusYear
 * and the checkDate flag that ButtonAdd_Clicked reads before saving through App.CardsManager and
 * App.Cards. OnAppearing subscribes to App.ChargingSessionsUpdated and OnDisappearing removes that
 * handler, while the isAppearing flag lets code change the refund picker without the confirmation
 * handler persisting the change.
 */
using BadgeView.Shared;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using LanreDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardsEditPage : ContentPage
    {
        /// <summary>
        /// Must be false for ButtonAdd_Clicked to save; the focus handlers of all three entries set
        /// it to false.
        /// </summary>
        bool firstInput;
        /// <summary>
        /// Result of the last CheckDate call that reached its parsing step; calls that skip parsing
        /// leave the previous value in place.
        /// </summary>
        bool checkDate;
        /// <summary>
        /// Two-character month taken from the expiry text; CheckDate parses the date only when this
        /// is not null.
        /// </summary>
        string myMonth;
        /// <summary>
        /// Month and two-digit year parsed by CheckDate; ButtonAdd_Clicked stores them with
        /// ToString, so month 7 is saved as "7", not "07".
        /// </summary>
        int cusMonth;
        int cusYear;
        /// <summary>
        /// The card being edited, or in add mode the card built on save, which stays null until
        /// then.
        /// </summary>
        Card card;
        bool isEditCard;
        /// <summary>
        /// Optional page placed beneath this one in the navigation stack after a successful save,
        /// so popping lands on it.
        /// </summary>
        ContentPage pageToInsertBefore;
        /// <summary>
        /// Position in App.Cards of the edited card, found by number in the constructor; saved
        /// edits are copied back into this slot.
        /// </summary>
        int editCardIndex;
        /// <summary>
        /// Guard read by PickerRefundMethod_CheckedChanged; while true, selection changes made by
        /// code skip the confirmation and the server update.
        /// </summary>
        bool isAppearing;

        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }
        /// <summary>
        /// Passing a card selects edit mode; card and isEditCard must be set before
        /// SetStaticLabels, which reads both to fill the entries.
        /// </summary>
        public CardsEditPage(ContentPage pageToInsertBefore = null, Card card = null)
        {
            InitializeComponent();
            this.pageToInsertBefore = pageToInsertBefore;
            if (card != null)
            {
                this.card = card;
                isEditCard = true;
                editCardIndex = App.Cards.FindIndex(c => c.Number == this.card.Number);
            }
            SetStaticLabels();

            // Trims any fourth character, so typing "1234" leaves "123", and drops focus from the
            // entry once three characters are present.
            EntryCVV.TextChanged += (sender, args) =>
            {
                var s = EntryCVV.Text;
                if (s.Length > 3)
                {
                    s = s.Remove(s.Length - 1);
                    EntryCVV.Text = s;
                }

                if (s.Length == 3)
                    EntryCVV.Unfocus();
            };
            // In add mode a generic card image is shown; in edit mode the brand image comes from
            // the first digit of the stored number.
            if (!isEditCard)
                CardImage.Source = Application.Current.Resources["CardAdd"].ToString();
            else
            {
                string cardNumber = card.Number;
                SettingsView.Theme theme = SettingsView.CurrTheme;
                // When the user follows the system theme, that setting is stored again and the OS
                // theme picks the image variant: Light gives the White variant, while Dark or an
                // unspecified theme gives the Black one.
                if (theme == SettingsView.Theme.SystemTheme)
                {
                    App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                    App.currTheme = SettingsView.Theme.SystemTheme.ToString();
                    OSAppTheme appTheme = Application.Current.RequestedTheme;
                    if (appTheme == OSAppTheme.Dark)
                        theme = SettingsView.Theme.Black;
                    else if (appTheme == OSAppTheme.Light)
                        theme = SettingsView.Theme.White;
                    else
                        theme = SettingsView.Theme.Black;
                }
                CardImage.Source = Card.CardTypeByFirstNumber(cardNumber[0], theme == SettingsView.Theme.White);
            }
        }
        /// <summary>
        /// Validates the MM/YY expiry and sets cusMonth, cusYear and checkDate. Parsing runs only
        /// when myMonth is set and the text is exactly five characters; otherwise all three fields
        /// keep their earlier values.
        /// </summary>
        public void CheckDate()
        {
            // The four-digit year minus 2000 gives the two-digit form used in the YY part of the
            // entry.
            int yearNow = DateTime.Now.Year - 2000;
            int monthNow = DateTime.Now.Month;
            string s = EntryExpDate.Text;
            // In edit mode the month is re-read from the first two characters on each call,
            // provided the text is longer than two characters.
            if (isEditCard)
            {
                if (s.Length > 2)
                {
                    myMonth = $"{string.Empty}{s[0].ToString()}{s[1].ToString()}";
                }
            }

            if (myMonth != null && s != null && s.Length == 5)
            {
                try
                {
                    cusMonth = Convert.ToInt32(myMonth);
                    // Removing the slash and subtracting month times 100 isolates the year:
                    // "07/31" becomes "0731", and 731 minus 700 gives 31.
                    s = s.Remove(2, 1);
                    cusYear = Convert.ToInt32(s) - cusMonth * 100;

                    // A date passes if the year is not in the past, the month is at most 12, and
                    // within the current year the month is not earlier than now; a card expiring
                    // this month still passes.
                    if (cusYear >= yearNow && cusMonth <= 12)
                    {
                        if (cusMonth >= monthNow)
                            checkDate = true;
                        else if (cusYear > yearNow)
                            checkDate = true;
                        else
                            checkDate = false;
                    }
                    else
                        checkDate = false;
                }
                catch
                {
                    // Non-numeric characters make Convert.ToInt32 throw, which is treated as an
                    // invalid date.
                    checkDate = false;
                }
            }
        }
        /// <summary>
        /// Fills labels from resources and, in edit mode, pre-fills the entries from card in the
        /// same formats the input handlers produce.
        /// </summary>
        public void SetStaticLabels()
        {
            if (!isEditCard)
            {
                ButtonAdd.Text = BankCardsResource.AddCard;
                LabelAddACard.Text = BankCardsResource.AddCard;
                LabelCardNumber.Text = $"{BankCardsResource.CardNumber}:";
                LabelExp.Text = $"{BankCardsResource.ExpirationDate}:";
                EntryCardNumber.Placeholder = "xxxx xxxx xxxx xxxx";
            }
            else
            {
                ButtonAdd.Text = PersonalDataResource.Save;
                LabelAddACard.Text = PersonalDataResource.Edit;
                LabelCardNumber.Text = $"{BankCardsResource.CardNumber}:";
                LabelExp.Text = $"{BankCardsResource.ExpirationDate}:";

                string cardNumber = string.Empty;
                // Inserts a space after every fourth digit except the sixteenth:
                // "1234567812345678" becomes "1234 5678 1234 5678", the 19 characters
                // ButtonAdd_Clicked requires.
                for (int i = 0; i < card.Number.Length; i++)
                {
                    cardNumber += card.Number[i].ToString();
                    if ((i + 1) % 4 == 0 && i + 1 != 16)
                        cardNumber += " ";
                }
                EntryCardNumber.Text = cardNumber;
                string expMonth = string.Empty;
                // Months up to 9 get a leading zero so the text matches the five-character MM/YY
                // form CheckDate parses: month "7" with year "31" shows "07/31".
                if (int.Parse(card.ExpMonth) <= 9)
                    expMonth = $"0{card.ExpMonth}";
                else
                    expMonth = card.ExpMonth;
                EntryExpDate.Text = expMonth + "/" + card.ExpYear;
                EntryCVV.Text = card.CVV;
            }
            LabelRefundToVirtualAccount.Text = ChargingResource.ReturnToMainAccount;
            LabelRefundToCard.Text = ChargingResource.ReturnToCard;
            LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription;
            LabelRefundType.Text = ChargingResource.RefundMethod;
        }
        /// <summary>
        /// Opens the single relevant session directly, or hands off to the main menu's sessions
        /// screen.
        /// </summary>
        async void ActiveSessionClicked(System.Object sender, System.EventArgs e)
        {
            // The JSON round trip works on a copy, so the RemoveAll below does not remove entries
            // from App.ChargingSessions.
            List<ChargingSession> activeSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Sessions that are done with an idle tariff but no idle start are left out of the
            // count.
            activeSessions.RemoveAll(s => s.IdleTariffId.HasValue == true && s.IdleStartDate.HasValue == false && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With zero or several sessions left, the sessions screen of the main menu page
            // handles the choice.
            if (activeSessions.Count == 1)
            {
                var session = activeSessions.FirstOrDefault();
                // If the status string does not parse, status holds the enum default and the
                // switch still runs with it.
                Enum.TryParse(session?.Status, out ChargingSessionStatusEnum status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                    // Reservations open the reservation page; every other status, SessionStart
                    // included, opens the charging page.
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session, false));
                        break;
                }
            }
            else
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
        }
        /// <summary>
        /// Subscribes to session updates and refreshes the badge at once, then restores the refund
        /// picker from the customer's settings.
        /// </summary>
        protected override void OnAppearing()
        {
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
            // Set before SelectedIndex changes below so the confirmation handler ignores them, and
            // cleared once they are done.
            isAppearing = true;
            // Settings is a comma-separated list; the presence of RM selects the account option at
            // index 1, and missing customer data or settings fall back to the card option at index
            // 0.
            string[] settings = App.CustomerData?.Settings?.Split(',');
            if (settings != null)
                if (settings.Contains(SettingEnum.RM.ToString()))
                {
                    PickerRefundMethod.SelectedIndex = 1;
                    LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + ". " + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
                }
                else
                {
                    PickerRefundMethod.SelectedIndex = 0;
                    LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + ". " + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
                }
            else
            {
                PickerRefundMethod.SelectedIndex = 0;
                LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + ". " + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            SecurLabel.Text = PersonalDataResource.SecurityText;
            isAppearing = false;

            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            // On displays narrower than 800 pixels the middle grid row shrinks to 0.3 star.
            if (displayInfo.Width < 800)
            {
                this.MiddleRow.Height = new GridLength(0.3, GridUnitType.Star);
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Removing the handler pairs with OnAppearing, so repeated visits do not stack
            // subscriptions and the hidden page stops reacting to updates.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }
        /// <summary>
        /// Refreshes the session badge from the server. Being async void, it catches errors itself
        /// and reports them to App Center, and the badge then keeps its previous state.
        /// </summary>
        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                    var session = sessions.First();
                    ActiveSessionsButtonBadge2.IsVisible = true;
                    // The badge colour follows the first session only: purple for a reservation,
                    // yellow for an idle period, and otherwise the current colour is left as it
                    // is.
                    if (session.ReservationStartDate.HasValue)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    else if (session.IdleStartDate.HasValue)
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                }
                else if (sessions.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Confirms and persists a refund method change made by the user.
        /// </summary>
        async void PickerRefundMethod_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            // Changes made by code while isAppearing is true skip the dialog and the server call.
            if (isAppearing)
                return;

            bool res = await DisplayAlert(ChargingResource.Warning, MenuResource.SwitchRefundTypeQuestion, ChargingResource.Yes, ChargingResource.No);

            if (!res)
            {
                // Declining flips the picker back between its two options under the guard, so the
                // revert does not reach the dialog again.
                isAppearing = true;
                if (PickerRefundMethod.SelectedIndex == 1)
                    PickerRefundMethod.SelectedIndex = 0;
                else
                    PickerRefundMethod.SelectedIndex = 1;
                isAppearing = false;
                return;
            }

            string[] settings = App.CustomerData?.Settings?.Split(',');
            // Rebuilds the settings without empty entries or RM, then appends RM only for the
            // account option: "A,RM,B" becomes "A,B" for index 0 and "A,B,RM" for index 1.
            List<string> enums = settings?.Where(s => !string.IsNullOrEmpty(s) && s != SettingEnum.RM.ToString()).ToList() ?? new List<string>();
            if (PickerRefundMethod.SelectedIndex == 1)
            {
                enums.Add(SettingEnum.RM.ToString());
                LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            else
                LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;

            // Only Id and Settings are filled in the data sent to the server.
            CustomerData customerData = new CustomerData
            {
                Id = App.CustomerData.Id,
                Settings = string.Join(",", enums)
            };

            // App.CustomerData.Settings changes only when the call reports success; otherwise it
            // keeps the old list while the picker shows the new choice.
            bool result = await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(customerData));
            if (result)
                App.CustomerData.Settings = customerData.Settings;
        }

        /// <summary>
        /// Sets the picker to the card option and shows its description; this method itself sends
        /// nothing to the server.
        /// </summary>
        void LabelRefundToCard_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerRefundMethod.SelectedIndex = 0;
            LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        /// <summary>
        /// Sets the picker to the account option and shows its description; this method itself
        /// sends nothing to the server.
        /// </summary>
        void LabelRefundToVirtualAccount_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerRefundMethod.SelectedIndex = 1;
            LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + "." + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        /// <summary>
        /// Keeps the number as groups of four digits separated by spaces, up to 16 digits.
        /// </summary>
        void EntryCardNumber_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (EntryCardNumber.Text == null)
                return;

            // The handler detaches itself while rewriting Text, because each assignment would
            // raise TextChanged again and recurse; both exit paths reattach it.
            EntryCardNumber.TextChanged -= EntryCardNumber_TextChanged;

            string s = EntryCardNumber.Text;
            string ss = s.Replace(" ", string.Empty);
            if (ss.All(char.IsDigit))
            {
                // On growth only, a space follows the 4th, 8th or 12th digit when that group has
                // none yet: "1234" becomes "1234 ". If OldTextValue is null the lifted comparison
                // is false and nothing is appended.
                if (e.NewTextValue.Length > e?.OldTextValue?.Length)
                    if (ss.Length == 4 && s.Length == 4 || ss.Length == 8 && s.Length == 9 || ss.Length == 12 && s.Length == 14)
                        EntryCardNumber.Text = s + " ";

                // A 17th digit is dropped by cutting the last character.
                if (ss.Length > 16)
                    EntryCardNumber.Text = s.Remove(s.Length - 1);

                // At exactly 16 digits the text is rebuilt in grouped form, which also regroups
                // pasted or oddly spaced input, and focus moves to the expiry entry.
                if (ss.Length == 16)
                {
                    int lastIndex = 3;
                    var numArr = ss.ToCharArray();
                    string finalSs = string.Empty;
                    for (int i = 0; i < numArr.Length; i++)
                    {
                        finalSs += numArr[i].ToString();
                        if (i == lastIndex)
                        {
                            finalSs += " ";
                            lastIndex = lastIndex + 4;
                        }
                    }
                    // The loop also appends a space after the 16th digit at index 15, so the last
                    // character is cut, leaving 19 characters.
                    EntryCardNumber.Text = finalSs.Remove(finalSs.Length - 1);
                    EntryExpDate.Focus();
                }
                EntryCardNumber.TextChanged += EntryCardNumber_TextChanged;
                return;
            }
            // When a non-digit other than a space is present, the last character is removed,
            // undoing the latest keystroke when that added it.
            EntryCardNumber.Text = s.Remove(s.Length - 1);
            EntryCardNumber.TextChanged += EntryCardNumber_TextChanged;
        }

        /// <summary>
        /// Validates and saves the card, then returns to the previous page; a 500 ms click delay
        /// filters repeated taps.
        /// </summary>
        async void ButtonAdd_Clicked(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            // CheckDate runs first so checkDate, cusMonth and cusYear reflect the current expiry
            // text.
            CheckDate();
            // Length 19 is 16 digits plus three separating spaces.
            if (!firstInput && (checkDate == true && EntryCardNumber.Text?.Length == 19))
            {
                // Duplicate numbers are rejected only when adding; in edit mode the duplicate
                // check is skipped.
                if (App.Cards.Exists(card => card.Number == EntryCardNumber.Text.Replace(" ", string.Empty)) && !isEditCard)
                {
                    Toast.ToastShort(Navigation, BankCardsResource.ReCards);
                    return;
                }

                if (!isEditCard)
                {
                    card = new Card
                    {
                        Number = EntryCardNumber.Text.Replace(" ", string.Empty),
                        CVV = EntryCVV.Text,
                        ExpMonth = cusMonth.ToString(),
                        ExpYear = cusYear.ToString()
                    };

                    // The first card added becomes the main card. CardsManager is created here if
                    // needed. The number is stored after AddCard, which makes the customer's card
                    // account on the first card.
                    if (Card.MainCardNumber == string.Empty)
                    {
                        Card.MainCardNumber = card.Number;

                        if (App.CardsManager == null)
                            App.CardsManager = new CardsManager(App.CustomerData);
                    }
                    App.Cards.Add(card);
                    await App.CardsManager.AddCard(card);
                    if (Card.MainCardNumber == card.Number)
                        App.CardsManager.MainCardNumber = Card.MainCardNumber;
                }
                else
                {
                    // If the main card is edited, the main number moves to the new number on both
                    // Card and the manager before the old entry is removed.
                    if (card.Number == Card.MainCardNumber)
                    {
                        Card.MainCardNumber = EntryCardNumber.Text.Replace(" ", string.Empty);
                        App.CardsManager.MainCardNumber = Card.MainCardNumber;
                    }
                    // RemoveCard receives the card while it still holds its old values; the fields
                    // are overwritten only afterwards, and the card is then added again.
                    await App.CardsManager.RemoveCard(card);

                    card.Number = EntryCardNumber.Text.Replace(" ", string.Empty);
                    card.CVV = EntryCVV.Text;
                    card.ExpMonth = cusMonth.ToString();
                    card.ExpYear = cusYear.ToString();
                    await App.CardsManager.AddCard(card);

                    // Copies the edited values into the App.Cards slot found in the constructor.
                    App.Cards[editCardIndex].Number = card.Number;
                    App.Cards[editCardIndex].CVV = card.CVV;
                    App.Cards[editCardIndex].ExpMonth = card.ExpMonth;
                    App.Cards[editCardIndex].ExpYear = card.ExpYear;
                }

                // Puts pageToInsertBefore directly below the current top page, so the PopAsync
                // below leaves the user on it.
                if (pageToInsertBefore != null)
                    Application.Current.MainPage.Navigation.InsertPageBefore(pageToInsertBefore, Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1]);

                // Marks the card list as changed for other pages before leaving.
                App.isNeedUpdateCard = true;
                await App.PopAsync();
            }
            else
                Toast.ToastShort(Navigation, BankCardsResource.DataIncorrectly);
        }

        /// <summary>
        /// Highlights the focused entry's label in green; ChangeColorsUnFocused restores the theme
        /// text colour from resources.
        /// </summary>
        void ChangeColorsFocused(Label label)
        {
            label.TextColor = Color.FromHex("#41A250");
        }
        void ChangeColorsUnFocused(Label label)
        {
            label.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }

        /// <summary>
        /// Resets the entry colour, which EntryCardNumber_Unfocused may have greyed for an invalid
        /// number.
        /// </summary>
        void EntryCardNumber_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            firstInput = false;
            ChangeColorsFocused(LabelCardNumber);
            EntryCardNumber.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }
        void EntryCardNumber_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelCardNumber);

            if (EntryCardNumber.Text != null && EntryCardNumber.Text != string.Empty)
            {
                // Unspaced text gets spaces inserted at 4, 9 and 14. Each position counts the
                // spaces added before it, so "1234567812345678" becomes "1234 5678 1234 5678", and
                // positions past the end of shorter text are skipped.
                if (!EntryCardNumber.Text.Contains(" ") && EntryCardNumber.Text.Count() != 20)
                    for (int counter = 4; counter <= 16; counter += 5)
                        if (counter < EntryCardNumber.Text.Length && EntryCardNumber.Text[counter] != ' ')
                            EntryCardNumber.Text = EntryCardNumber.Text.Insert(counter, " ");
            }
            if (!string.IsNullOrEmpty(EntryCardNumber?.Text))
            {
                string ss = EntryCardNumber.Text.Replace(" ", string.Empty);
                // Exactly 16 digits count as valid and show the brand image for the first digit,
                // using the same theme mapping as the constructor; anything else greys the text
                // and shows the generic image.
                if (!string.IsNullOrEmpty(ss) && ss.Length == 16 && Card.IsStringFromDigits(ss))
                {
                    EntryCardNumber.TextColor = (Color)Application.Current.Resources["mainTextColor"];

                    SettingsView.Theme theme = SettingsView.CurrTheme;
                    if (theme == SettingsView.Theme.SystemTheme)
                    {
                        App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                        App.currTheme = SettingsView.Theme.SystemTheme.ToString();
                        OSAppTheme appTheme = Application.Current.RequestedTheme;
                        if (appTheme == OSAppTheme.Dark)
                            theme = SettingsView.Theme.Black;
                        else if (appTheme == OSAppTheme.Light)
                            theme = SettingsView.Theme.White;
                        else
                            theme = SettingsView.Theme.Black;
                    }
                    CardImage.Source = Card.CardTypeByFirstNumber(ss[0], theme == SettingsView.Theme.White);
                }
                else
                {
                    EntryCardNumber.TextColor = Color.FromHex("#9599A0");
                    CardImage.Source = Application.Current.Resources["CardAdd"].ToString();
                }
            }
            // Re-validating here keeps checkDate current when focus leaves the number entry.
            CheckDate();
        }
        void EntryExpDate_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsFocused(LabelExp);
            firstInput = false;
            EntryExpDate.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }
        void EntryExpDate_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelExp);
            CheckDate();
        }
        void EntryCVV_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            firstInput = false;
            ChangeColorsFocused(LabelCVV);
            EntryCVV.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }
        void EntryCVV_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            CheckDate();
            ChangeColorsUnFocused(LabelCVV);
            // A null CVV greys the entry; any other value, empty text included, keeps the normal
            // colour.
            if (EntryCVV.Text != null)
                EntryCVV.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            else
                EntryCVV.TextColor = Color.FromHex("#9599A0");
        }

        /// <summary>
        /// Back and swipe both pop the page behind the same 500 ms tap filter.
        /// </summary>
        async void ButtonBack_Tapped(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }
        async void OnSwipedLeft(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }

    }
}
