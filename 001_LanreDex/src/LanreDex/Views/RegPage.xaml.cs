/*
 * Runs a sign-up form for a private customer: email, password and confirmation, first and last
 * name, country and phone, plus a legal-consent switch built in code. Each entry is checked only
 * when it loses focus. The unfocus handlers write accepted values into localCustomerData, which is
 * also the page's BindingContext, and mark rejected fields by setting their label to the error
 * colour #CC4f49. After every change, ButtonContinueEnabled reads those label colours, the ready
 * flags, the picker index and the switch to turn the continue button on or off. Continue sends the
 * collected data through App.DataManager and opens RegNextPage on a result of 200.
 */
using System;
using System.Linq;
using System.Reflection;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using LanreDex.Helpers;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegPage : ContentCommonPage
    {
        /// <summary>
        /// The consent switch is built here, not in XAML, and the constructor adds it to
        /// GridSwitchLegal. It starts off, so the continue button can't be enabled until the user
        /// turns it on.
        /// </summary>
        readonly Switch checkLegal =
            new Switch
            { HorizontalOptions = LayoutOptions.Center, IsToggled = false, BackgroundColor = (Color)Application.Current.Resources["mainBackgroundColor"] };
        /// <summary>
        /// Collects the validated field values and is sent as-is by ButtonContinue_Clicked. A value
        /// is written only when its field passes validation, so a field that was never accepted
        /// leaves its property unset.
        /// </summary>
        CustomerData localCustomerData;
        /// <summary>
        /// Set by the country picker and passed to LegalInformationView, so the legal text follows
        /// the chosen country.
        /// </summary>
        bool isChoosenSlovakia;
        readonly string entryColor;
        readonly string entryFocusedColor;
        /// <summary>
        /// Chooses the back target: true pops this page, false opens the main menu. When false,
        /// OnAppearing also marks menu item 1 as active.
        /// </summary>
        readonly bool isFromLogin;
        /// <summary>
        /// These flags record that the name, last-name and phone fields were accepted. They are
        /// needed because an empty field resets its label to the normal colour, and a colour check
        /// alone would then let the button through.
        /// </summary>
        bool isNameReady;
        bool isLastNameReady;
        bool isPhoneReady;

        /// <summary>
        /// Ordering matters here. The picker is filled from App.CustomersCountries before its
        /// handler is attached, and the button starts disabled until ButtonContinueEnabled first
        /// runs from a field or switch event.
        /// </summary>
        public RegPage(bool isFromLogin)
        {
            InitializeComponent();
            this.isFromLogin = isFromLogin;
            entryColor = ((Color)Application.Current.Resources["mainTextColor"]).ToString();
            entryFocusedColor = ((Color)Application.Current.Resources["mainTextColor"]).ToString();
            ButtonLegalInformation.BackgroundColor = Color.FromHex("#414957");
            EntryEmail.SendBackgroundTintListColorChanged(entryColor);
            EntryPassword.SendBackgroundTintListColorChanged(entryColor);
            EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);
            EntryLastName.SendBackgroundTintListColorChanged(entryColor);
            EntryFirstName.SendBackgroundTintListColorChanged(entryColor);
            EntryPhone.SendBackgroundTintListColorChanged(entryColor);
            localCustomerData = new CustomerData();
            BindingContext = localCustomerData;
            ButtonContinue.IsEnabled = false;
            ButtonContinue.Opacity = 0.5;
            LabelButtonContinue.IsEnabled = false;
            LabelButtonContinue.Opacity = 0.5;
            EntryEmail.Focus();
            // The picker handler maps countries by position: index 0 runs the Ukraine block and
            // index 1 the Slovakia block. So the key order of App.CustomersCountries decides which
            // country each item sets.
            foreach (var item in App.CustomersCountries.Keys)
            {
                PickerCountry.Items.Add(item);
            }

            SetStaticLabels();
            PickerCountry.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;
            checkLegal.Toggled += CheckLegal_Toggled;
            GridSwitchLegal.Children.Add(checkLegal);
        }

        /// <summary>
        /// Returns the assembly that contains App.
        /// </summary>
        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;
        /// <summary>
        /// Fills every visible caption and placeholder from the resource strings. The continue
        /// label keeps the resource's original casing on iOS and is upper-cased on other platforms.
        /// </summary>
        public void SetStaticLabels()
        {
            ButtonLegalInformation.Text = PersonalDataResource.LicenseAgreement;
            if (Device.RuntimePlatform == "iOS")
            {
                LabelButtonContinue.Text = MenuResource.SignUp;
            }
            else
            {
                LabelButtonContinue.Text = MenuResource.SignUp.ToUpper();
            }

            ButtonContinue.Text = MenuResource.SignUp.ToUpper();
            ButtonContinue.TextColor = Color.White;
            LabelEmail.Text = PersonalDataResource.EnterEmail;
            LabelPass.Text = PersonalDataResource.EnterPassword;
            LabelPassRepeat.Text = PersonalDataResource.ConfirmPassword;
            LabelFirstName.Text = PersonalDataResource.EnterName;
            LabelLastName.Text = PersonalDataResource.EnterLastName;
            LabelCountry.Text = PersonalDataResource.Country;
            CountryLabel.Text = PersonalDataResource.NotSelected;
            LabelEntryPhone.Text = PersonalDataResource.EnterPhone;
            LabelIAcceptLicense.Text = PersonalDataResource.AcceptLicense;
            LabelCheckIn.Text = MenuResource.SignUp;
            EntryPhone.Placeholder = PersonalDataResource.Phone;
            EntryLastName.Placeholder = PersonalDataResource.Lastname;
            EntryFirstName.Placeholder = PersonalDataResource.Name;
            EntryPasswordRepeat.Placeholder = PersonalDataResource.ConfirmPassword;
            EntryPassword.Placeholder = MenuResource.Password;
            EntryEmail.Placeholder = PersonalDataResource.Email;
        }

        /// <summary>
        /// The switch colour is read again from the resources on each appearance, so a resource
        /// change made while the page was hidden is applied.
        /// </summary>
        protected override void OnAppearing()
        {
            DependencyService.Get<IKeyboardInteractions>()?.HideKeyboard();
            checkLegal.BackgroundColor = (Color)Application.Current.Resources["mainBackgroundColor"];
            if (!isFromLogin)
            {
                App.MasterCommonPage?.SetActiveMenuItem(1);
            }
        }

        /// <summary>
        /// Calls ClearEvents on the entries before the base handler runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            EntryFirstName.ClearEvents();
            EntryLastName.ClearEvents();
            EntryFirstName.ClearEvents();
            EntryPhone.ClearEvents();
            EntryEmail.ClearEvents();
            EntryPassword.ClearEvents();
            EntryPasswordRepeat.ClearEvents();
            base.OnDisappearing();
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the default pop does not happen.
        /// This handler then picks the target from isFromLogin.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isFromLogin)
            {
                App.PopAsync().Forget();
            }
            else
            {
                App.OpenMainMenu();
            }

            return true;
        }

        /// <summary>
        /// The busy popup is closed on both branches. On failure, the page stays as it was and this
        /// method shows no message.
        /// </summary>
        async void ButtonContinue_Clicked(object sender, EventArgs e)
        {
            localCustomerData.CustomerType = CustomerTypeEnum.Private.ToString();
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            // This overwrites the Language that the country picker set, using the stored
            // "Language" property (default en). The value sent to the server is therefore the app
            // language, not the one tied to the country.
            localCustomerData.Language = App.GetProperty<LanguageEnum>("Language", LanguageEnum.en).ToString();

            if (await App.RunTaskWithDelay(App.DataManager.AddCustomerData(localCustomerData, App.DeviceToken)) == 200)
            {
                // Serializing to JSON and reading it back gives App.CustomerData a separate
                // object, so later edits to localCustomerData don't change it.
                App.CustomerData = JsonConvert.DeserializeObject<CustomerData>(JsonConvert.SerializeObject(localCustomerData));
                App.SetLanguage(App.CustomerData?.Language);
                // Stores the email together with the DataManager cookies from the request that
                // just succeeded.
                await DependencyService.Get<ICredentialsManager>()?.SaveCredentials(localCustomerData?.Email, App.DataManager.Cookies);
                await Navigation.PopAllPopups();
                await App.PushAsync(new RegNextPage());
            }
            else
            {
                await Navigation.PopAllPopups();
            }
        }

        /// <summary>
        /// Returns early when App.IsClickDelayed(500) is true. Otherwise it goes to the same target
        /// as the hardware back button.
        /// </summary>
        async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            if (isFromLogin)
            {
                await App.PopAsync();
            }
            else
            {
                App.OpenMainMenu();
            }
        }

        void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
            EntryEmail.Placeholder = string.Empty;
            LabelEmail.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            if (EntryEmail.Text == string.Empty || EntryEmail.Text == null)
            {
                LabelEmail.TextColor = Color.FromHex("#CC4f49");
                EntryEmail.Placeholder = PersonalDataResource.Email;
                EntryEmail.Opacity = 0.35;
            }
            else if (EntryEmail.Text.Contains("@") && EntryEmail.Text.Contains("."))
            {
                EntryEmail.Opacity = 1;
                EntryEmail.SendBackgroundTintListColorChanged(entryColor);
                localCustomerData.Email = EntryEmail.Text;
            }
            else
            {
                LabelEmail.TextColor = Color.FromHex("#CC4f49");
                EntryEmail.Opacity = 0.35;
            }

            // An empty string resets the label to the normal colour, so a field that was left
            // empty is not shown as an error. A null text keeps the error colour, and
            // ButtonContinueEnabled still blocks empty input through its length check.
            if (EntryEmail.Text == string.Empty)
            {
                LabelEmail.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }

            ButtonContinueEnabled();
        }

        /// <summary>
        /// Passwords need at least five characters. The password is stored only when the repeat
        /// entry already matches, so typing the confirmation first and the password second still
        /// works.
        /// </summary>
        void EntryPassword_Unfocused(object sender, FocusEventArgs e)
        {
            LabelPass.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            if (EntryPassword.Text?.Length >= 5)
            {
                LabelPass.TextColor = Color.FromHex("#41A250");
                EntryPassword.Opacity = 1;
                EntryPassword.SendBackgroundTintListColorChanged(entryColor);
                if (EntryPasswordRepeat.Text == EntryPassword.Text)
                {
                    LabelPass.TextColor = Color.FromHex("#41A250");
                    LabelPassRepeat.TextColor = Color.FromHex("#41A250");
                    EntryPassword.Opacity = 1;
                    EntryPassword.SendBackgroundTintListColorChanged(entryColor);
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);

                    localCustomerData.Password = EntryPassword.Text;
                }
                else
                {
                    LabelPassRepeat.TextColor = Color.FromHex("#CC4f49");
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);
                }
            }
            else
            {
                // A short password turns both password labels to the error colour and shows a
                // toast. This keeps the continue button off until both entries are checked again.
                LabelPass.TextColor = Color.FromHex("#CC4f49");
                EntryPassword.Placeholder = MenuResource.Password;
                EntryPassword.Opacity = 0.35;
                LabelPassRepeat.TextColor = Color.FromHex("#CC4f49");
                EntryPasswordRepeat.Placeholder = MenuResource.Password;
                EntryPasswordRepeat.Opacity = 0.35;
                Toast.ToastShort(Navigation, MenuResource.TooShortPassword);
            }
            ButtonContinueEnabled();
        }

        /// <summary>
        /// Any non-null repeat that equals the password is stored and shown as valid, even when the
        /// password is shorter than five characters. In that case the password label still carries
        /// the error colour, which keeps the button disabled.
        /// </summary>
        void EntryPasswordRepeat_Unfocused(object sender, FocusEventArgs e)
        {
            LabelPassRepeat.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            if (EntryPasswordRepeat.Text != null)
            {
                if (EntryPassword.Text != null && EntryPassword.Text.Length >= 5 && EntryPasswordRepeat.Text == EntryPassword.Text)
                {
                    LabelPassRepeat.TextColor = Color.FromHex("#41A250");
                    EntryPasswordRepeat.Opacity = 1;
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);

                    localCustomerData.Password = EntryPassword.Text;
                }
                else if (EntryPassword.Text != null && EntryPasswordRepeat.Text == EntryPassword.Text)
                {
                    LabelPassRepeat.TextColor = Color.FromHex("#41A250");
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);

                    localCustomerData.Password = EntryPassword.Text;
                }
                else if (EntryPassword.Text != null && EntryPasswordRepeat.Text != EntryPassword.Text)
                {
                    LabelPassRepeat.TextColor = Color.FromHex("#CC4f49");
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);
                }
                else
                {
                    LabelPassRepeat.TextColor = Color.FromHex("#CC4f49");
                    EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryColor);
                }
            }
            else
            {
                LabelPassRepeat.TextColor = Color.FromHex("#CC4f49");
                EntryPasswordRepeat.Placeholder = MenuResource.Password;
                EntryPasswordRepeat.Opacity = 0.35;
            }
            ButtonContinueEnabled();
        }

        /// <summary>
        /// The focus handlers bring opacity back to 1, since the unfocus handlers dim rejected
        /// fields to 0.35.
        /// </summary>
        void EntryEmail_Focused(object sender, FocusEventArgs e)
        {
            EntryEmail.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryEmail.Opacity = 1;
        }
        void EntryPassword_Focused(object sender, FocusEventArgs e)
        {
            EntryPassword.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryPassword.Opacity = 1;
        }
        void EntryPasswordRepeat_Focused(object sender, FocusEventArgs e)
        {
            EntryPasswordRepeat.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryPasswordRepeat.Opacity = 1;
        }

        /// <summary>
        /// Uses the error colour #CC4f49 on the labels as the per-field fail flag. It also needs a
        /// non-empty email longer than three characters, both passwords filled in, all three ready
        /// flags set, a country selected and the consent switch on. Any miss sets the button and
        /// its label to disabled at 0.35 opacity.
        /// </summary>
        void ButtonContinueEnabled()
        {
            if (LabelEmail.TextColor != Color.FromHex("#CC4f49") && LabelPass.TextColor != Color.FromHex("#CC4f49") && EntryEmail.Text != null && EntryEmail.Text.Length > 3 && LabelPassRepeat.TextColor != Color.FromHex("#CC4f49") && LabelEntryPhone.TextColor != Color.FromHex("#CC4f49") && LabelFirstName.TextColor != Color.FromHex("#CC4f49") && LabelLastName.TextColor != Color.FromHex("#CC4f49") && EntryEmail.Text != string.Empty && !string.IsNullOrEmpty(EntryPassword.Text) && !string.IsNullOrEmpty(EntryPasswordRepeat.Text) && isNameReady && isLastNameReady && isPhoneReady && PickerCountry.SelectedIndex >= 0 && checkLegal.IsToggled == true)
            {
                ButtonContinue.IsEnabled = true;
                ButtonContinue.Opacity = 1;
                LabelButtonContinue.IsEnabled = true;
                LabelButtonContinue.Opacity = 1;
            }
            else
            {
                ButtonContinue.IsEnabled = false;
                ButtonContinue.Opacity = 0.35;
                LabelButtonContinue.IsEnabled = false;
                LabelButtonContinue.Opacity = 0.35;
            }
        }
        /// <summary>
        /// The phone is checked as country prefix plus typed digits. It must be exactly 13
        /// characters and parse as a long. For example, "+380" plus "123456789" gives
        /// "+380123456789", which has 13 characters and parses, with the leading plus sign allowed,
        /// to 380123456789, the value that is stored.
        /// </summary>
        void EntryPhone_Unfocused(object sender, FocusEventArgs e)
        {
            LabelEntryPhone.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            // Before a country is chosen, PhoneTemplate.Text may be empty. The typed text alone
            // then has to reach 13 characters.
            var currentPhone = PhoneTemplate.Text + EntryPhone.Text;
            if (string.IsNullOrWhiteSpace(currentPhone))
            {
                EntryPhone.Placeholder = PersonalDataResource.Phone;
                isPhoneReady = false;
                EntryPhone.Opacity = 0.35;
                LabelEntryPhone.TextColor = Color.FromHex("#CC4f49");
            }
            else if (currentPhone.Length != 13 || long.TryParse(currentPhone, out long parsedPhone) == false)
            {
                LabelEntryPhone.TextColor = Color.FromHex("#CC4f49");
                isPhoneReady = false;
                EntryPhone.Opacity = 0.35;
            }
            else
            {
                EntryPhone.SendBackgroundTintListColorChanged(entryColor);
                localCustomerData.Phone = parsedPhone;
                EntryPhone.Opacity = 1;
                isPhoneReady = true;
            }

            // As with email, an empty phone entry clears the error colour. isPhoneReady stays
            // false, so the button remains disabled.
            if (EntryPhone.Text == string.Empty)
            {
                LabelEntryPhone.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            }
            ButtonContinueEnabled();
        }

        void EntryPhone_Focused(object sender, FocusEventArgs e)
        {
            EntryPhone.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryPhone.Opacity = 1;
        }

        /// <summary>
        /// Whitespace-only names are rejected. Any other text is stored unchanged, including
        /// leading or trailing spaces.
        /// </summary>
        void EntryFirstName_Unfocused(object sender, FocusEventArgs e)
        {
            LabelFirstName.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            if (string.IsNullOrWhiteSpace(EntryFirstName.Text))
            {
                EntryFirstName.Placeholder = PersonalDataResource.Name;
                EntryFirstName.Opacity = 0.35;
                isNameReady = false;
                LabelFirstName.TextColor = Color.FromHex("#CC4f49");
            }
            else
            {
                EntryFirstName.Opacity = 1;
                EntryFirstName.SendBackgroundTintListColorChanged(entryColor);
                localCustomerData.FirstName = EntryFirstName.Text;
                isNameReady = true;
            }
            if (EntryFirstName.Text == string.Empty)
            {
                LabelFirstName.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            }

            ButtonContinueEnabled();
        }

        void EntryFirstName_Focused(object sender, FocusEventArgs e)
        {
            EntryFirstName.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryFirstName.Opacity = 1;
        }

        /// <summary>
        /// Works the same way as the first-name check, but for the last name, and sets
        /// isLastNameReady.
        /// </summary>
        void EntryLastName_Unfocused(object sender, FocusEventArgs e)
        {
            LabelLastName.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            if (string.IsNullOrWhiteSpace(EntryLastName.Text))
            {
                EntryLastName.Placeholder = PersonalDataResource.Lastname;
                EntryLastName.Opacity = 0.35;
                isLastNameReady = false;
                LabelLastName.TextColor = Color.FromHex("#CC4f49");
            }
            else
            {
                EntryLastName.Opacity = 1;
                EntryLastName.SendBackgroundTintListColorChanged(entryColor);
                localCustomerData.LastName = EntryLastName.Text;
                isLastNameReady = true;
            }
            if (EntryLastName.Text == string.Empty)
            {
                LabelLastName.TextColor = (Color)(Application.Current.Resources["mainTextColor"]);
            }

            ButtonContinueEnabled();
        }

        void EntryLastName_Focused(object sender, FocusEventArgs e)
        {
            EntryLastName.SendBackgroundTintListColorChanged(entryFocusedColor);
            EntryLastName.Opacity = 1;
        }

        /// <summary>
        /// Tapping the visible country label opens the picker by giving it focus.
        /// </summary>
        void CountryLabel_Tapped(object sender, EventArgs e)
        {
            PickerCountry.Focus();
        }
        /// <summary>
        /// A negative index marks the country as missing. Index 0 sets the +380 prefix with UA, UAH
        /// and uk, and index 1 sets the +421 prefix with SK, EUR and sk. Any higher index only
        /// triggers the button check, and a prefix change is not re-validated until the phone field
        /// loses focus again.
        /// </summary>
        void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PickerCountry.SelectedIndex < 0)
            {
                CountryLabel.Text = PersonalDataResource.NotSelected;
                CountryLabel.Opacity = 0.35;
                LabelCountry.TextColor = Color.FromHex("#CC4f49");
                PickerCountry.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            }
            else if (PickerCountry.SelectedIndex == 0)
            {
                isChoosenSlovakia = false;
                PhoneTemplate.Text = "+380";
                CountryLabel.Opacity = 1;
                CountryLabel.Text = PersonalDataResource.Ukraine;
                localCustomerData.Country = nameof(CountryEnum.UA);
                localCustomerData.DefaultCurrency = nameof(CurrencyEnum.UAH);
                localCustomerData.Language = nameof(LanguageEnum.uk);
            }
            else if (PickerCountry.SelectedIndex == 1)
            {
                isChoosenSlovakia = true;
                PhoneTemplate.Text = "+421";
                CountryLabel.Opacity = 1;
                CountryLabel.Text = MenuResource.Slovakia;
                localCustomerData.Country = nameof(CountryEnum.SK);
                localCustomerData.DefaultCurrency = nameof(CurrencyEnum.EUR);
                localCustomerData.Language = nameof(LanguageEnum.sk);
            }
            ButtonContinueEnabled();
        }

        void CheckLegal_Toggled(object sender, ToggledEventArgs e)
        {
            ButtonContinueEnabled();
        }

        /// <summary>
        /// A left swipe does the same as the back button, with the same 500 check.
        /// </summary>
        async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }

            if (isFromLogin)
            {
                await App.PopAsync();
            }
            else
            {
                App.OpenMainMenu();
            }
        }
        /// <summary>
        /// Skips the action when App.IsClickDelayed(1000) is true. It opens the legal text for the
        /// country currently chosen, as tracked by isChoosenSlovakia.
        /// </summary>
        async void ButtonLegalInformation_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(1000))
            {
                return;
            }
            await App.PushAsync(new LegalInformationView(false, isChoosenSlovakia));
        }
    }
}
