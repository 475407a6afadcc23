/*
 * Lets a customer edit their personal data on a copy of App.CustomerData and then save it. The
 * constructor deep-copies the customer through a JSON round trip, binds the page to that copy, and
 * fills the sex, birth date, town and name controls from the stored data. Focus, selection and
 * unfocus handlers write edits into the copy as the user works. Save and Back first call
 * IsInfoChanged to compare the controls with App.CustomerData. Save sends the copy to
 * DataManager.ChangeCustomerData, and only if that succeeds does it replace App.CustomerData with
 * a fresh copy and leave the page.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Views;
using LanreDex.Helpers;
using Newtonsoft.Json;
using Norrivio.Chargers.BackendCommon;
using Plugin.Messaging;
using LanreDex.Services;
using Microsoft.AppCenter.Crashes;
using System.Reflection;
using LanreDex.Res;
using LanreDex.Controls;

namespace LanreDex.Views
{
    //MAC 1.1.1.1 Змінити дані - Изменить данные
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalInfoEditPage : ContentPage
    {

        /// <summary>
        /// Working copy the page edits. It never shares an instance with App.CustomerData, so
        /// unsaved edits don't reach the rest of the app.
        /// </summary>
        private CustomerData localCustomerData;
        private LanguageEnum language = App.GetProperty<LanguageEnum>("Language", LanguageEnum.en);
        private DateTime defaultBirthDate;

        public PersonalInfoEditPage()
        {
            InitializeComponent();
            // Records the picker's XAML default before any stored birth date is applied. Save
            // treats any other date as a user choice.
            defaultBirthDate = PickerBirthDate.Date;
            // The JSON serialize/deserialize round trip makes a deep copy, so binding and handler
            // edits touch only localCustomerData.
            localCustomerData = JsonConvert.DeserializeObject<CustomerData>(JsonConvert.SerializeObject(App.CustomerData));
            BindingContext = localCustomerData;

            try
            {
                // Enum.Parse throws when Country is null or not a CountryEnum name. The catch
                // reports this to App Center and lets construction continue.
                CountryEnum country = (CountryEnum)Enum.Parse(typeof(CountryEnum), localCustomerData.Country);
                TranslationExtension.GetTranslation(country, language);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            SetStaticLabels();

            if (localCustomerData.BirthDate != null)
            {
                PickerBirthDate.Date = (DateTime)localCustomerData.BirthDate;
                DateLabel.Text = PickerBirthDate.Date.ToString("dd.MM.yyyy");
            }

            IDictionary<string, bool> sex = App.CustomersSex;
            var keys = sex.Keys.ToList();
            foreach (var key in keys)
            {
                PickerSex.Items.Add(key);
            }
            if (localCustomerData.Sex != null)
            {
                // Finds the first key whose value equals the stored Sex. If none matches, Find
                // returns null, IndexOf gives -1 and index 0 is used. The label then shows Male
                // for index 0 and Female for any other index.
                int index = PickerSex.Items.IndexOf(keys.Find(obj => sex[obj] == localCustomerData.Sex));
                PickerSex.SelectedIndex = index != -1 ? index : 0;
                if (PickerSex.SelectedIndex == 0)
                {
                    SexLabel.Text = PersonalDataResource.Male;
                }
                else
                {
                    SexLabel.Text = PersonalDataResource.Female;
                }
            }
            else
            {
                SexLabel.Text = PersonalDataResource.NotSelected;
            }

            // Organizations reuse the first-name entry for OrganizationName and hide the
            // last-name, sex and birth-date controls.
            if (App.CustomerData?.CustomerType == CustomerTypeEnum.Organization.ToString())
            {
                EntryFirstName.Text = App.CustomerData?.OrganizationName;
                LabelLastName.IsVisible = false;
                EntryLastName.IsVisible = false;
                PickerSex.IsVisible = false;
                LabelSex.IsVisible = false;
                PickerBirthDate.IsVisible = false;
                LabelBday.IsVisible = false;
            }
            else
            {
                EntryFirstName.Text = App.CustomerData?.FirstName;
                EntryLastName.Text = App.CustomerData?.LastName;

                // The current address is shown only as a placeholder ("-" when it is an empty
                // string), so Text stays null. IsInfoChanged and EntryAddress_Unfocused read a
                // null Text as "address not edited".
                EntryAddress.Placeholder = App.CustomerData?.Address == string.Empty ? "-" : App.CustomerData?.Address;
            }
        }

        /// <summary>
        /// Returns the assembly that contains App.
        /// </summary>
        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }
        public void SetStaticLabels()
        {
            LabelFirstName.Text = PersonalDataResource.Name;
            LabelLastName.Text = PersonalDataResource.Lastname;
            LabelSex.Text = PersonalDataResource.Sex;
            LabelBday.Text = PersonalDataResource.DateBirth;
            LabelTown.Text = PersonalDataResource.City;
            LabelAddress.Text = PersonalDataResource.Address;
            LabelEditing.Text = PersonalDataResource.Edit;
            // SetStaticLabels runs from both the constructor and OnAppearing, so it re-applies
            // localized texts after a language change; the town list itself is built only once.
            SetTownPicker();
        }

        private void SetTownPicker()
        {
            // Guard that stops the town list from being filled a second time when the page
            // reappears.
            if (EntryTown.Items.Count > 0)
            {
                return;
            }
            // SK customers get the SK town list from embedded resources; every other country gets
            // the UA list.
            var townfileName = "LanreDex.Assets.towns_ua.txt";
            Assembly assembly = typeof(RegNextPage).GetTypeInfo().Assembly;
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                townfileName = "LanreDex.Assets.towns_sk.txt";
            }
            Stream stream = assembly.GetManifestResourceStream(townfileName);

            var text = string.Empty;

            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            var arr = text.Split('\n');
            foreach (var item in arr)
            {
                string townName = string.Empty;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the last character of each split line is dropped. This relies on
                    // every line having at least one character.
                    townName = item.Remove(item.Length - 1, 1);
                }
                else
                {
                    townName = item;
                }

                EntryTown.Items.Add(townName);

                // Preselects the stored town. If several lines match, the last match stays
                // selected.
                if (App.CustomerData.Town == townName)
                {
                    EntryTown.SelectedItem = townName;
                }
            }

            // When no town matched, the picker title acts as a placeholder, coloured from the
            // "mainTextColor" resource.
            if (EntryTown.SelectedIndex == -1)
            {
                EntryTown.Title = PersonalDataResource.City;
                EntryTown.SetDynamicResource(Picker.TitleColorProperty, "mainTextColor");
            }
        }

        protected override void OnAppearing()
        {
            language = App.GetProperty<LanguageEnum>("Language", LanguageEnum.en);
            EntryFirstName.Focus();
            SetStaticLabels();

            var keyboardHelper = DependencyService.Get<IKeyboardInteractions>();
            // Focusing the first-name entry can raise the soft keyboard, so it is hidden again
            // right after.
            keyboardHelper?.HideKeyboard();
        }

        protected override bool OnBackButtonPressed()
        {

            // Returning true stops the platform's default pop. ButtonBack_Tapped decides whether
            // to prompt, save or pop.
            ButtonBack_Tapped(new object(), new EventArgs());
            return true;
        }

        private bool IsInfoChanged()
        {
            try
            {
                // Starts from the stored values and overrides each one only when its picker holds
                // a value. Unselected controls therefore count as unchanged.
                bool? localSex = App.CustomerData.Sex;
                DateTime? localBirthDay = App.CustomerData.BirthDate;

                if (PickerSex.SelectedIndex != -1)
                {
                    localSex = App.CustomersSex[PickerSex.SelectedItem.ToString()];
                }

                // A picker date equal to today is read as "not picked" and keeps the stored birth
                // date. Save instead compares against defaultBirthDate.
                if (PickerBirthDate.Date != DateTime.Today)
                {
                    localBirthDay = PickerBirthDate.Date;
                }

                bool birthDate = localBirthDay != App.CustomerData.BirthDate;
                bool firstName = EntryFirstName.Text != (App.CustomerData.CustomerType == CustomerTypeEnum.Organization.ToString() ? App.CustomerData.OrganizationName : App.CustomerData.FirstName);
                bool lastName = EntryLastName.Text != App.CustomerData.LastName;
                // With no town selected, SelectedItem is null and ToString throws. The catch then
                // reports the error and returns true.
                bool town = EntryTown.SelectedItem.ToString() != App.CustomerData.Town;
                // A null Text means the user never typed into the address entry, so it is not
                // counted as a change.
                bool address = EntryAddress.Text != null && EntryAddress.Text != App.CustomerData.Address;
                bool sex = localSex != App.CustomerData.Sex;

                // if none of these are true, return false
                if (!(birthDate || firstName || lastName || town || address || sex))
                {
                    return false;
                }

                // else return true
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any exception is treated as a change, so callers go on to save or to ask the
                // user.
                return true;
            }
        }

        private void SexLabel_Tapped(object sender, EventArgs e)
        {
            PickerSex.Focus();
        }

        private void PickerSex_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is labelled Male and any other index Female, matching the label logic in the
            // constructor. The bool itself always comes from App.CustomersSex by key.
            if (PickerSex.SelectedIndex >= 0)
            {
                if (PickerSex.SelectedIndex == 0)
                {
                    SexLabel.Text = PersonalDataResource.Male;
                    localCustomerData.Sex = App.CustomersSex[PickerSex.SelectedItem.ToString()];
                }
                else
                {
                    SexLabel.Text = PersonalDataResource.Female;
                    localCustomerData.Sex = App.CustomersSex[PickerSex.SelectedItem.ToString()];
                }
            }
            else
            {
                localCustomerData.Sex = null;
            }
        }

        private async void SaveInfo_Clicked(object sender, EventArgs e)
        {
            // Ignores taps that arrive within 500 ms of the previous click.
            if (App.IsClickDelayed(500))
            {
                return;
            }
            // Nothing differs from the stored data, so the page closes without a server call.
            if (!IsInfoChanged())
            {
                await App.PopAsync();
                return;
            }
            Save();

        }
#pragma warning disable CA1822 // Mark members as static
        private async void Save()
        {
            // Copies the name entries again so text still being typed, without an unfocus event,
            // is included.
            if (App.CustomerData.CustomerType == CustomerTypeEnum.Organization.ToString())
            {
                localCustomerData.OrganizationName = EntryFirstName.Text;
            }
            else
            {
                localCustomerData.FirstName = EntryFirstName.Text;
                localCustomerData.LastName = EntryLastName.Text;
            }

            // Birth date is written only when the picker moved away from its initial XAML default.
            if (PickerBirthDate.Date != defaultBirthDate)
            {
                localCustomerData.BirthDate = PickerBirthDate.Date;
            }

            // On success a new copy is stored in App.CustomerData so the app and this page never
            // share one instance; the language is reapplied and the page pops. On failure the page
            // stays open with localCustomerData kept.
            if (await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(localCustomerData), Navigation))
            {
                App.CustomerData = JsonConvert.DeserializeObject<CustomerData>(JsonConvert.SerializeObject(localCustomerData));
                App.SetLanguage(App.CustomerData?.Language);
                Helpers.Toast.ToastShort(Navigation, PersonalDataResource.InformationChanged + "!");
                await App.PopAsync();
            }
            else
            {
                Helpers.Toast.ToastShort(Navigation, MenuResource.CheckInternetMessage);
            }
        }
#pragma warning restore CA1822 // Mark members as static
        private void ChangeColorsFocused(Label label)
        {
            // Fixed green highlight for the label of the control that has focus.
            label.TextColor = Color.FromHex("#41A250");
        }
#pragma warning disable CA1822 // Mark members as static
        private void ChangeColorsUnFocused(Label label, CustomPicker entry, string data)
        {
            // Restores the theme's "mainTextColor" resource to the label.
            label.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }
#pragma warning restore CA1822 // Mark members as static
#pragma warning disable CA1822 // Mark members as static
        private void ChangeColorsUnFocusedEntry(Label label, CustomEntry entry, string data)
        {
            label.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }
#pragma warning restore CA1822 // Mark members as static

        private void EntryFirstName_Focused(object sender, FocusEventArgs e)
        {
            ChangeColorsFocused(LabelFirstName);
        }

        private void EntryFirstName_Unfocused(object sender, FocusEventArgs e)
        {
            // Mirrors the name entries into localCustomerData, using OrganizationName for
            // organizations.
            if (App.CustomerData.CustomerType == CustomerTypeEnum.Organization.ToString())
            {
                localCustomerData.OrganizationName = EntryFirstName.Text;
            }
            else
            {
                localCustomerData.FirstName = EntryFirstName.Text;
                localCustomerData.LastName = EntryLastName.Text;
            }
            ChangeColorsUnFocusedEntry(LabelFirstName, EntryFirstName, App.CustomerData.FirstName);
        }

        private void EntryLastName_Focused(object sender, FocusEventArgs e)
        {
            ChangeColorsFocused(LabelLastName);
        }

        private void EntryLastName_Unfocused(object sender, FocusEventArgs e)
        {
            ChangeColorsUnFocusedEntry(LabelLastName, EntryLastName, App.CustomerData.LastName);
        }

        private void EntryPhone_Focused(object sender, FocusEventArgs e)
        {
        }

        private void EntryPhone_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void EntryEmail_Focused(object sender, FocusEventArgs e)
        {
        }

        private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void EntryTown_Focused(object sender, FocusEventArgs e)
        {
            ChangeColorsFocused(LabelTown);
        }

        private void EntryTown_Unfocused(object sender, FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelTown, EntryTown, App.CustomerData.Town);
        }

        private void EntryPostIndex_Focused(object sender, FocusEventArgs e)
        {
        }

        private void EntryPostIndex_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void EntryAddress_Focused(object sender, FocusEventArgs e)
        {
            ChangeColorsFocused(LabelAddress);
        }

        private void EntryAddress_Unfocused(object sender, FocusEventArgs e)
        {
            ChangeColorsUnFocusedEntry(LabelAddress, EntryAddress, App.CustomerData.Address);
            // A null Text means the entry was never edited, so the stored address in the copy is
            // left as it is.
            if (EntryAddress.Text != null)
            {
                localCustomerData.Address = EntryAddress.Text;
            }
        }

        private void DateLabel_Tapped(object sender, EventArgs e)
        {
            PickerBirthDate.Focus();
        }

        private void PickerBirthDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Formats the chosen date as day.month.year, e.g. 5 March 1990 becomes "05.03.1990".
            DateLabel.Text = PickerBirthDate.Date.ToString("dd.MM.yyyy");
        }

        private void ButtonChangePassword_Clicked(object sender, EventArgs e)
        {
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            // With unsaved changes the user is asked to save. Yes calls Save, which pops only
            // after the server call succeeds. No pops and discards the copy.
            if (IsInfoChanged())
            {
                if (await DisplayAlert(null, PersonalDataResource.Save + "?", PersonalDataResource.Yes, PersonalDataResource.No))
                {
                    Save();
                }
                else
                {
                    await App.PopAsync();
                }
            }
            else
            {
                await App.PopAsync();
            }
        }

        private void EntryTown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (-1) leaves the town already held in localCustomerData
            // unchanged.
            if (EntryTown.SelectedIndex != -1)
            {
                localCustomerData.Town = EntryTown.SelectedItem.ToString();
            }
        }
    }
}
