/*
 * Add-or-edit page for one electric car, with cascading brand, model and battery-capacity pickers
 * and a licence-plate entry. Picker handlers fill the bound carData: choosing a brand rebuilds the
 * model list, and choosing a model rebuilds the capacity list. OnAppearing loads brands from
 * App.DataManager and pre-fills from existCar when editing. The add button either saves changes to
 * existCar or creates a new car, then navigates by fromAccount. While the page is visible it also
 * listens for session updates to refresh a badge that links to active charging sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Models;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXing;
using BadgeView.Shared;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Navigation;
using LanreDex.Helpers;
using LanreDex.Res;
using Application = Xamarin.Forms.Application;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarsEditPage : ContentPage
    {
        /// <summary>
        /// Car being edited; null means the page adds a new car, which switches the heading, button
        /// text and the save path.
        /// </summary>
        CarData existCar;
        /// <summary>
        /// New car for the current customer, set as BindingContext; picker handlers and
        /// AddCars_Clicked write their values into it.
        /// </summary>
        CarData carData;
        Dictionary<string, CarBaseInfo.Model[]> carsDic;
        /// <summary>
        /// Models of the currently selected brand; GetYears looks up the selected model here, so it
        /// must be set before a model is chosen.
        /// </summary>
        CarBaseInfo.Model[] curModelDic;
        /// <summary>
        /// When true, a newly added car is also made the customer's default car after saving.
        /// </summary>
        bool isMainCar;

        /// <summary>
        /// Chooses the account layout (back button, no skip) versus the onboarding layout (skip
        /// button) and where to navigate after adding.
        /// </summary>
        bool fromAccount = true;

        public CarsEditPage(bool fromAccount = true, CarData existCar = null, bool isMainCar = false)
        {
            InitializeComponent();
            // On Android the real Picker controls are shown and their label mirrors hidden; on
            // other platforms the labels show the selection and forward taps to the hidden
            // pickers.
            if (Device.RuntimePlatform == "Android")
            {
                LabelPickerBrand.IsVisible = false;
                LabelPickerModel.IsVisible = false;
                LabelPickerYear.IsVisible = false;
                PickerBrand.IsVisible = true;
                PickerModel.IsVisible = true;
                PickerYear.IsVisible = true;
            }

            this.fromAccount = fromAccount;
            this.existCar = existCar;
            this.isMainCar = isMainCar;
            carData = new CarData { CustomerId = App.CustomerData.Id };
            this.BindingContext = carData;

            // Rearranges the grid rows, spans and margins for the two layouts; only the onboarding
            // variant shows and enables Skip.
            if (this.fromAccount)
            {
                Grid.SetRowSpan(ImageBrand, 2);
                Grid.SetRowSpan(StackEntryCar, 2);
                Grid.SetRow(StackEntryCar, 2);
                Grid.SetRowSpan(StackButtons, 1);
                Grid.SetRow(StackButtons, 4);
                ButtonSkip.IsEnabled = false;
                ButtonSkip.IsVisible = false;
                GridButtonBack.IsVisible = true;
                StackEntryCar.Margin = new Thickness(0);
                ButtonAdd.Margin = new Thickness(0);
                StackButtons.Margin = new Thickness(0, 5);
                ImageBrand.Margin = new Thickness(0);
            }
            else
            {
                Grid.SetRowSpan(ImageBrand, 1);
                Grid.SetRowSpan(StackEntryCar, 2);
                Grid.SetRow(StackEntryCar, 1);
                Grid.SetRowSpan(StackButtons, 2);
                Grid.SetRow(StackButtons, 3);
                ButtonSkip.IsEnabled = true;
                ButtonSkip.IsVisible = true;
                GridButtonBack.IsVisible = false;
                StackEntryCar.Margin = new Thickness(0, -3, 0, 0);
                ButtonAdd.Margin = new Thickness(0);
                StackButtons.Margin = new Thickness(0, 7, 0, 0);
                ImageBrand.Margin = new Thickness(0, 9, 0, -8);

            }

            if (this.existCar != null)
            {
                LabelAdd.Text = PersonalDataResource.Edit;
            }


        }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;


        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // Round-tripping through JSON gives a separate list and objects, so RemoveAll below
            // does not alter App.ChargingSessions.
            var session = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ChargingSession>>(Newtonsoft.Json.JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops finished sessions that have an idle tariff but whose idle period never
            // started, so they don't count toward the single-session shortcut.
            session.RemoveAll(s => s.IdleTariffId != null && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            // With exactly one remaining session its own page opens; with zero or several, the
            // main menu's sessions list opens instead.
            if (session.Count == 1)
            {
                var session2 = session.FirstOrDefault();
                ChargingSessionStatusEnum state;
                // If Status does not parse, state keeps the enum's default value and the switch
                // runs with that.
                Enum.TryParse(session2?.Status, out state);
                switch (state)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session2));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session2, true));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(session2));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
            return;
        }


        protected override async void OnAppearing()
        {
            SetStaticLabels();
            // Brands are fetched before the early return below, so they are requested even when
            // that branch returns.
            var brands = await App.DataManager.GetBrands();
            await Navigation.PopAllPopups();

            #region Поправка на быстрый вход

            // When the top of the navigation stack is a LoginPage it is removed and the method
            // returns, skipping picker setup and the session subscription for this appearance.
            var loginPage = Navigation.NavigationStack.LastOrDefault() as LoginPage;
            if (loginPage != null)
            {
                Navigation.RemovePage(loginPage);
                return;
            }

            #endregion

            PickerBrand.ItemsSource = new List<CarBaseInfo.CarBrand>(brands);
            if (existCar != null)
            {
                if (!String.IsNullOrEmpty(existCar.Brand))
                {
                    // The saved brand must exist in the fetched list; First throws
                    // InvalidOperationException otherwise. A missing model leaves no model selected
                    // and the saved model in the car data.
                    PickerBrand.SelectedItem = brands.First(b => b.Brand == existCar.Brand);
                    curModelDic = brands.Where(b => b.Brand == existCar.Brand).Select(b => b.Models).First();
                    PickerModel.ItemsSource = new List<string>(curModelDic.Select(m => m.Name));
                    PickerModel.SelectedItem = curModelDic.FirstOrDefault(m => m.Name == existCar.Model)?.Name;
                    carData.Model = existCar.Model;
                    // Selects the saved capacity only if the capacity list already contains that
                    // value.
                    PickerYear.SelectedItem = existCar.BatteryCapacity;
                }

                EntryRegNumber.Text = existCar.RegNumber;
            }

            // Subscribed here and removed in OnDisappearing, so the badge refreshes only while the
            // page is visible; the direct call fills it immediately.
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();
        }

        protected override void OnDisappearing()
        {
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        async void App_ChargingSessionsUpdated()
        {
            // The method is async void, so the catch keeps a failed session fetch from escaping
            // and reports it to App Center instead.
            try
            {
                var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                if (sessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = sessions.Count.ToString();
                    // The first session picks the badge colour: purple when it has a reservation
                    // start, yellow when idle has started, otherwise the colour is left as it was.
                    // Example: two sessions with the first reserved give text "2" in purple.
                    var sess = sessions.First();

                    ActiveSessionsButtonBadge2.IsVisible = true;
                    if (sess.ReservationStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (sess.IdleStartDate != null)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }
                }
                else if (sessions.Count <= 0)
                {
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = sessions.ToString();
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Reapplies localized captions on every appearance and copies each picker's current
        /// selection into its label mirror.
        /// </summary>
        void SetStaticLabels()
        {
            LabelBrand.Text = $"{CarsResources.Make}:";
            LabelModel.Text = $"{CarsResources.Model}:";
            LabelCapacity.Text = $"{CarsResources.Capacity},{CarsResources.kWh}:";
            LabelRegNumber.Text = $"{CarsResources.LicensePlateNumber}:";
            LabelAdd.Text = CarsResources.AddElectricCar;


            LabelPickerBrand.Text = PickerBrand?.SelectedItem?.ToString();            
            LabelPickerModel.Text = PickerModel?.SelectedItem?.ToString();
            LabelPickerYear.Text = PickerYear?.SelectedItem?.ToString();            

            EntryRegNumber.Placeholder = CarsResources.EnterLicenseNumber;

            EntryRegNumber.Opacity = 1;
            if (existCar != null)
            {
                ButtonAdd.Text = PersonalDataResource.Edit;
            }
            else
            {
                ButtonAdd.Text = CarsResources.AddElectricCar;
            }

            ButtonSkip.Text = CarsResources.Skip;
        }


        /// <summary>
        /// Despite the name, returns the battery capacities (kWh) of the selected model, copied in
        /// order; e.g. Capacity [40, 62] yields [40.0, 62.0]. With no selected model it falls back
        /// to the first model of a new CarBaseInfo.
        /// </summary>
        List<double> GetYears()
        {
            var type = PickerModel.SelectedItem.GetType();
            var model = PickerModel?.SelectedItem != null ? curModelDic.First(m => m.Name == PickerModel.SelectedItem.ToString()) : new CarBaseInfo().Models[0];
            var years = new List<double>(model.Capacity.Length);
            foreach (var capacity in model.Capacity)
            {
                years.Add(capacity);
            }
            return years;
        }

        async void Skip_Clicked(System.Object sender, System.EventArgs e)
        {
            // Both buttons are disabled first so a repeated tap cannot push the main menu twice.
            ButtonAdd.IsEnabled = false;
            ButtonSkip.IsEnabled = false;
            App.MasterCommonPage = new MainMenuView();
            await App.PushAsync(App.MasterCommonPage);
            // A LoginPage is inserted beneath the new main menu, so going back from the menu lands
            // on the login page.
            Application.Current.MainPage.Navigation.InsertPageBefore(new LoginPage(false), App.MasterCommonPage);
        }

        async void PickerBrand_SelectedIndexChanged(object sender, EventArgs e)
        {
            var brandSelectedItem = (CarBaseInfo.CarBrand)PickerBrand.SelectedItem;
            // A null selection yields an empty model list rather than an exception.
            curModelDic = (brandSelectedItem)?.Models;
            PickerModel.ItemsSource = new List<string>(curModelDic?.Select(m => m.Name) ?? Enumerable.Empty<string>());
            LabelPickerBrand.Text = brandSelectedItem?.Brand;
            if (PickerModel.ItemsSource.Count > 0)
            {
                // Selecting the first model raises PickerModel_SelectedIndexChanged, which
                // rebuilds the capacity list for that model.
                PickerModel.SelectedIndex = 0;
                LabelPickerModel.Text = PickerModel.ItemsSource[0].ToString();
                carData.Model = PickerModel.ItemsSource[0].ToString();
            }
        }


        void PickerModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PickerModel.SelectedItem == null)
            {
                return;
            }

            carData.Model = PickerModel?.SelectedItem?.ToString();
            // The capacity handler is detached while its ItemsSource is replaced and index 0
            // chosen, then reattached; the capacity is written directly in between. Example:
            // capacities [40, 62] set BatteryCapacity to 40.
            PickerYear.SelectedIndexChanged -= PickerYear_SelectedIndexChanged;
            PickerYear.ItemsSource = GetYears();
            PickerYear.SelectedIndex = 0;
            // Capacities are stored as doubles and read back by parsing SelectedItem.ToString();
            // an empty list leaves BatteryCapacity null.
            carData.BatteryCapacity = PickerYear?.SelectedItem == null ? (double?)null : Double.Parse(PickerYear.SelectedItem.ToString());
            PickerYear.SelectedIndexChanged += PickerYear_SelectedIndexChanged;
            LabelPickerYear.Text = PickerYear?.SelectedItem?.ToString();
            LabelPickerModel.Text = PickerModel?.SelectedItem?.ToString();
        }

        void PickerYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PickerYear.SelectedItem == null)
            {
                return;
            }

            LabelPickerYear.Text = PickerYear.SelectedItem.ToString();
            carData.BatteryCapacity = PickerYear?.SelectedItem == null ? (double?)null : Double.Parse(PickerYear.SelectedItem.ToString());
        }


        /// <summary>
        /// Buttons are disabled and dimmed for the whole save; only a failed add (id 0) turns them
        /// back on.
        /// </summary>
        async void AddCars_Clicked(System.Object sender, System.EventArgs e)
        {
            ButtonAdd.IsEnabled = false;
            ButtonAdd.Opacity = 0.25;
            ButtonSkip.IsEnabled = false;

            carData.RegNumber = EntryRegNumber.Text;
            // Capacity and plate number are re-read from the controls at save time, not only from
            // the change handlers.
            carData.BatteryCapacity = PickerYear?.SelectedItem == null ? (double?)null : Double.Parse(PickerYear.SelectedItem.ToString());

            // Edit path: copies the page values onto existCar, saves it, reloads customer data and
            // marks the edited car as default in that local copy, then pops.
            if (existCar != null)
            {
                existCar.RegNumber = carData.RegNumber;
                existCar.Brand = carData.Brand;
                existCar.Model = carData.Model;
                existCar.BatteryCapacity = carData.BatteryCapacity;
                await App.RunTaskWithDelay(App.DataManager.ChangeCarData(existCar), Navigation);
                App.CustomerData = await App.RunTaskWithDelay(App.DataManager.GetCustomerData(), Navigation);
                // This default-car change is made on the reloaded App.CustomerData only; no
                // ChangeCustomerData call follows in this branch.
                App.CustomerData.DefaultCarId = existCar.Id;
                await App.PopAsync();
                return;
            }

            // A returned id of 0 is treated as a failed add.
            var newCarId = await App.RunTaskWithDelay(App.DataManager.AddCarData(carData), Navigation);
            if (newCarId != 0)
            {
                carData.Id = newCarId;
                // When App.CustomerData.Cars holds exactly one car, that car is made the default
                // and the customer record saved.
                if (App.CustomerData.Cars.Count == 1)
                {
                    App.CustomerData.DefaultCarId = App.CustomerData.Cars.First().Id;
                    await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(App.CustomerData), Navigation);
                }
                // From the account screen the page just pops; during onboarding it opens the main
                // menu with the login page beneath it, as Skip_Clicked does.
                if (fromAccount)
                {
                    await App.PopAsync();
                }
                else
                {
                    App.MasterCommonPage = new MainMenuView();
                    await App.PushAsync(App.MasterCommonPage);
                    Application.Current.MainPage.Navigation.InsertPageBefore(new LoginPage(false), App.MasterCommonPage);
                }

                if (isMainCar)
                {
                    // If saving the new default fails, the local DefaultCarId is rolled back to
                    // its previous value so it matches the server.
                    var oldId = App.CustomerData.DefaultCarId;
                    App.CustomerData.DefaultCarId = newCarId;
                    if (!await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(App.CustomerData), Navigation))
                    {
                        App.CustomerData.DefaultCarId = oldId;
                    }
                }
            }
            else
            {
                ButtonAdd.IsEnabled = true;
                ButtonAdd.Opacity = 1;
                ButtonSkip.IsEnabled = true;
            }

        }

        void ChangeColorsFocused(Label label)
        {
            // Highlights the caption of the focused field in green.
            label.TextColor = Color.FromHex("#41A250");
        }

        void ChangeColorsUnFocused(Label label)
        {
            // Restores the theme colour; the cast needs a Color stored under the "mainTextColor"
            // key in the application resources.
            label.TextColor = (Color)Application.Current.Resources["mainTextColor"];
        }

        async void ButtonBack_Tapped(System.Object sender, System.EventArgs e)
        {
            // When App.IsClickDelayed(500) returns true the pop is skipped, which stops repeated
            // taps from popping more than one page.
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PopAsync();
        }

        /// <summary>
        /// Swiping left is a second way back, with the same tap guard as the back button.
        /// </summary>
        async void OnSwipedLeft(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
            {
                return;
            }
            await App.PopAsync();
        }

        /// <summary>
        /// Tapping a row focuses its control; focusing a Picker opens its selection list, which
        /// lets the label mirrors open the hidden pickers.
        /// </summary>
        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerBrand.Focus();
        }

        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            PickerModel.Focus();
        }

        void TapGestureRecognizer_Tapped_2(System.Object sender, System.EventArgs e)
        {
            PickerYear.Focus();
        }

        void TapGestureRecognizer_Tapped_3(System.Object sender, System.EventArgs e)
        {
            EntryRegNumber.Focus();
        }

        /// <summary>
        /// Each focus and unfocus pair below recolours the caption label that belongs to that
        /// field.
        /// </summary>
        void PickerBrand_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsFocused(LabelBrand);
        }

        void PickerBrand_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelBrand);
        }

        void PickerModel_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsFocused(LabelModel);
        }

        void PickerModel_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelModel);
        }

        void PickerYear_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelCapacity);
        }

        void PickerYear_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsFocused(LabelCapacity);
        }

        void EntryRegNumber_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsUnFocused(LabelRegNumber);
        }

        void EntryRegNumber_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            ChangeColorsFocused(LabelRegNumber);
        }

        /// <summary>
        /// The label mirrors forward taps to their pickers, like the row tap handlers above.
        /// </summary>
        void LabelPickerModel_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerModel.Focus();
        }

        void LabelPickerBrand_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerBrand.Focus();
        }

        void LabelPickerYear_Tapped(System.Object sender, System.EventArgs e)
        {
            PickerYear.Focus();
        }
    }
}
