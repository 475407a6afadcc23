/*
 * A registration step that collects sex, birth date, town, postal code and address into a private
 * copy of the app's customer data and then saves it. The constructor clones App.CustomerData
 * through a JSON round trip and binds the page to that copy, so edits stay local until the save
 * succeeds. Each time the page appears it closes open popups, resets the label texts and fills the
 * town picker from an embedded text resource chosen by country. On a successful save the copy is
 * cloned back into App.CustomerData, the language is applied and the car editing page is pushed.
 */
using System;
using System.IO;
using System.Reflection;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Norrivio.Chargers.BackendCommon;

using Newtonsoft.Json;

using LanreDex.Helpers;
using LanreDex.Res;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegNextPage : ContentPage
    {
        /// <summary>
        /// Working copy that serves as BindingContext; it reaches App.CustomerData only after
        /// ChangeCustomerData reports success.
        /// </summary>
        CustomerData localCustomerData;
        string entryColor;
        string entryFocusedColor;
        /// <summary>
        /// The picker's starting date, kept as a sentinel so that ButtonReg_Clicked writes
        /// BirthDate only when the picker holds a different date.
        /// </summary>
        DateTime defaultBirthDate;
        public RegNextPage()
        {
            InitializeComponent();
            defaultBirthDate = PickerDate.Date;
            // SetStaticLabels, run from OnAppearing, later replaces this text with NotSelected.
            DateLabel.Text = defaultBirthDate.ToString("dd.MM.yyyy");
            // Serializing and then deserializing gives a separate object, so bound edits do not
            // change App.CustomerData.
            localCustomerData = JsonConvert.DeserializeObject<CustomerData>(JsonConvert.SerializeObject(App.CustomerData));
            BindingContext = localCustomerData;
            // Keys are added in the dictionary's enumeration order, and
            // PickerSex_SelectedIndexChanged shows the Male text for index 0 and Female for any
            // later index.
            foreach (var item in App.CustomersSex.Keys)
            {
                PickerSex.Items.Add(item);
            }
            ButtonReg.Text = PersonalDataResource.Next;
            // Both colors read the same resource and are kept as strings for
            // SendBackgroundTintListColorChanged.
            entryColor = Application.Current.Resources["mainTextColor"].ToString();
            entryFocusedColor = Application.Current.Resources["mainTextColor"].ToString();
            EntryAddress.SendBackgroundTintListColorChanged(entryColor);
            EntryPostIndex.SendBackgroundTintListColorChanged(entryColor);
        }
        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }
        /// <summary>
        /// Runs on every appearance, so SexLabel and DateLabel go back to NotSelected even if a
        /// value was picked earlier.
        /// </summary>
        public void SetStaticLabels()
        {
            LabelSex.Text = PersonalDataResource.Sex;
            SexLabel.Text = PersonalDataResource.NotSelected;
            LabelDateOfBirth.Text = PersonalDataResource.DateBirth;
            DateLabel.Text = PersonalDataResource.NotSelected;
            LabelTown.Text = PersonalDataResource.EnterCity;
            LabelIndex.Text = PersonalDataResource.EnterPostalCode;
            LabelAddress.Text = PersonalDataResource.EnterAddress;
            LabelCheckIn.Text = MenuResource.SignUp;
            EntryAddress.Placeholder = PersonalDataResource.Address;
            EntryPostIndex.Placeholder = PersonalDataResource.Index;
            SetTownPicker();
        }
        void SetTownPicker()
        {
            // The towns_ua resource is used unless the customer's country equals CountryEnum.SK's
            // name.
            string path = "LanreDex.Assets.towns_ua.txt";
            var assembly = typeof(RegNextPage).GetTypeInfo().Assembly;
            if (App.CustomerData.Country == CountryEnum.SK.ToString())
            {
                path = "LanreDex.Assets.towns_sk.txt";
            }
            string lineReaded;
            // If no resource has this name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            using (StreamReader r = new StreamReader(assembly.GetManifestResourceStream(path)))
            {
                lineReaded = r.ReadToEnd();
            }
            // Each line of the resource becomes one picker item, without the line's '\r' (every line
            // ends with "\r", which PersonalInfoEditPage drops as the line's last character on Android).
            foreach (var item in lineReaded.Split('\n'))
            {
                EntryTown.Items.Add(item.TrimEnd('\r'));
            }
            EntryTown.Title = PersonalDataResource.City;
            EntryTown.SetDynamicResource(Picker.TitleColorProperty, "mainTextColor");
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Removes any popup still open, such as the activity indicator pushed before
            // navigation, before the labels are reset.
            await Navigation.PopAllPopups();
            SetStaticLabels();
        }

        protected override void OnDisappearing()
        {
            EntryAddress.ClearEvents();
            EntryPostIndex.ClearEvents();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // отключаем системный back
            return true;
        }
        async void ButtonReg_Clicked(object sender, EventArgs e)
        {

            // The indicator stays open during the save; on failure the else branch removes it.
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp());
            if (PickerDate.Date != defaultBirthDate)
            {
                localCustomerData.BirthDate = PickerDate.Date;
            }
            // A true result from RunTaskWithDelay is treated as a successful save of the local
            // copy.
            if (await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(localCustomerData, false)))
            {
                // A fresh clone is stored so that later edits to localCustomerData do not leak
                // into the shared object.
                App.CustomerData = JsonConvert.DeserializeObject<CustomerData>(JsonConvert.SerializeObject(localCustomerData));
                // The null-conditional passes null as the language when CustomerData is null.
                App.SetLanguage(App.CustomerData?.Language);
                await App.PushAsync(new CarsEditPage(false));
            }
            else
            {
                await Navigation.PopAllPopups();
            }
        }

        void SexLabel_Tapped(object sender, EventArgs e)
        {
            PickerSex.Focus();
        }

        void PickerSex_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which restores the dimmed NotSelected
            // text without touching Sex.
            if (PickerSex.SelectedIndex < 0)
            {
                SexLabel.Opacity = 0.35;
                SexLabel.Text = PersonalDataResource.NotSelected;
            }
            else if (PickerSex.SelectedIndex == 0)
            {
                SexLabel.Opacity = 1;
                SexLabel.Text = PersonalDataResource.Male;
                // The stored value is looked up by the selected key, so it comes from
                // App.CustomersSex and not from the index.
                localCustomerData.Sex = App.CustomersSex[PickerSex.SelectedItem.ToString()];
            }
            else
            {
                SexLabel.Opacity = 1;
                SexLabel.Text = PersonalDataResource.Female;
                localCustomerData.Sex = App.CustomersSex[PickerSex.SelectedItem.ToString()];
            }
        }
        void EntryTown_Unfocused(object sender, FocusEventArgs e)
        {
            LabelTown.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }

        void EntryPostIndex_Unfocused(object sender, FocusEventArgs e)
        {
            // The placeholder is cleared first and put back below only when the field is empty.
            EntryPostIndex.Placeholder = string.Empty;
            LabelIndex.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            EntryPostIndex.SendBackgroundTintListColorChanged(entryColor);
            // Both null and empty text count as empty; the postal code then dims to 0.5, while the
            // address dims to 0.35.
            if (EntryPostIndex.Text == string.Empty || EntryPostIndex.Text == null)
            {
                EntryPostIndex.Placeholder = PersonalDataResource.EnterPostalCode;
                EntryPostIndex.Opacity = 0.5;
            }
            else
            {
                EntryPostIndex.Opacity = 1;
            }
        }

        void EntryAddress_Focused(object sender, FocusEventArgs e)
        {
            EntryAddress.Placeholder = string.Empty;
            EntryAddress.SendBackgroundTintListColorChanged(entryFocusedColor);
            // Green marks the label of the field that has focus; the unfocused handlers restore
            // mainTextColor.
            LabelAddress.TextColor = Color.FromHex("#41A250");
            EntryAddress.Opacity = 1;
        }

        void EntryAddress_Unfocused(object sender, FocusEventArgs e)
        {
            EntryAddress.Placeholder = string.Empty;
            LabelAddress.TextColor = (Color)Application.Current.Resources["mainTextColor"];
            EntryAddress.SendBackgroundTintListColorChanged(entryColor);

            // Whitespace-only text counts as filled and keeps full opacity.
            if (EntryAddress.Text == string.Empty || EntryAddress.Text == null)
            {
                EntryAddress.Placeholder = PersonalDataResource.Address;
                EntryAddress.Opacity = 0.35;
            }
            else
            {
                EntryAddress.Opacity = 1;
            }
        }

        void EntryTown_Focused(object sender, FocusEventArgs e)
        {
            LabelTown.TextColor = Color.FromHex("#41A250");
            EntryTown.Opacity = 1;
        }

        void EntryPostIndex_Focused(object sender, FocusEventArgs e)
        {
            EntryPostIndex.Placeholder = string.Empty;
            LabelIndex.TextColor = Color.FromHex("#41A250");
            EntryPostIndex.Opacity = 1;
            EntryPostIndex.SendBackgroundTintListColorChanged(entryFocusedColor);
        }

        void DateLabel_Tapped(object sender, EventArgs e)
        {
            PickerDate.Focus();
        }
        /// <summary>
        /// Only the label changes here; the date is copied into localCustomerData when the button
        /// is pressed.
        /// </summary>
        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            DateLabel.Opacity = 1;
            DateLabel.Text = PickerDate.Date.ToString("dd.MM.yyyy");
        }

        void PickerDate_Focused(object sender, FocusEventArgs e)
        {
            LabelDateOfBirth.TextColor = Color.FromHex("#41A250");
        }

        void PickerSex_Focused(object sender, FocusEventArgs e)
        {
            LabelSex.TextColor = Color.FromHex("#41A250");
        }

        void PickerDate_Unfocused(object sender, FocusEventArgs e)
        {
            LabelDateOfBirth.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }

        void PickerSex_Unfocused(object sender, FocusEventArgs e)
        {
            LabelSex.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }

        void EntryTown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The -1 check skips the case where no item is selected and SelectedItem is null.
            if (EntryTown.SelectedIndex != -1)
                localCustomerData.Town = EntryTown.SelectedItem.ToString();
        }
    }
}
