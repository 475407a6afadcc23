/*
 * Shows the customer's electric cars, lets the user pick, add, edit or delete the main (default)
 * car, and shows a badge for live charging sessions. OnAppearing loads the car catalog once,
 * subscribes to App.ChargingSessionsUpdated and calls RefreshData. RefreshData fetches customer
 * data, replaces the shared App.CustomerData, rebinds the list and calls InfoMainCar to fill the
 * main-car header. Selection handlers change DefaultCarId locally, persist it through
 * ChangeCustomerData and put the old id back when saving fails. The session subscription is
 * removed again in OnDisappearing.
 */
using FFImageLoading.Svg.Forms;
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarsPage : ContentCommonPage
    {
        /// <summary>
        /// Backing field for IsRefreshing; the property setter raises PropertyChanged so bindings
        /// follow it.
        /// </summary>
        private bool isRefreshing;
        public CarsPage()
        {
            InitializeComponent();
            // List rows are built by calling CreateCarCell for each item rather than from a
            // template declared in XAML.
            ListViewCars.ItemTemplate = new DataTemplate(CreateCarCell);
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public System.Reflection.Assembly SvgAssembly
        {
            get
            {
                // Resolved on every get as the assembly that declares App.
                return typeof(App).GetTypeInfo().Assembly;
            }
        }

        /// <summary>
        /// Return update 
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                // A new Command is created on each get. RefreshData is async void and is not
                // awaited, so IsRefreshing returns to false as soon as the first await inside it
                // yields, not when the data has arrived.
                return new Command(() =>
                {
                    this.IsRefreshing = true;

                    this.RefreshData();

                    IsRefreshing = false;
                });
            }
        }

        public void InfoMainCar()
        {
            // No car matches when DefaultCarId is null or the -1 marker set by
            // TapGestureRecognizer_Tapped. For example, DefaultCarId = -1 gives carData == null,
            // so the "not selected" branch runs and highlights that cell.
            CarData carData = App.CustomerData.Cars.Find(c => c.Id == App.CustomerData.DefaultCarId);
            if (carData == null)
            {

                StackMainCar.IsVisible = false;
                // Green background with white text marks the "car not selected" cell as the active
                // choice.
                CellFrameNotSelected.BackgroundColor = Color.FromHex("#41A250");
                CellFrameNotSelected.BorderColor = Color.FromHex("#41A250");
                NotSelected.TextColor = Color.FromHex("#FFFFFF");
                NoCars.IsVisible = true;
                EditButton.IsVisible = false;
                NoCarsStack.IsVisible = true;
                EditButton.IsEnabled = false;
                StackMainCar.IsVisible = false;
                CarImg.IsVisible = true;
                SplitRow.IsVisible = true;
            }
            else
            {
                NotSelected.TextColor = ((Color)(Application.Current.Resources["mainTextColor"]));
                // The default car was found in Cars here, so Count is at least 1 and each of these
                // flags takes its non-empty value.
                NoCars.IsVisible = App.CustomerData.Cars.Count == 0;
                EditButton.IsVisible = App.CustomerData.Cars.Count != 0;
                NoCarsStack.IsVisible = App.CustomerData.Cars.Count != 0;
                EditButton.IsEnabled = App.CustomerData.Cars.Count != 0;
                StackMainCar.IsVisible = App.CustomerData.Cars.Count != 0;
                CarImg.IsVisible = App.CustomerData.Cars.Count == 0;
                SplitRow.IsVisible = App.CustomerData.Cars.Count != 0;
                CellFrameNotSelected.BackgroundColor = ((Color)(Application.Current.Resources["personalButtonBackground"]));
                CellFrameNotSelected.BorderColor = ((Color)(Application.Current.Resources["personalButtonBackground"]));

                StackMainCar.IsVisible = true;
                MainCarBrand.Text = carData.Brand;
                MainCarModel.Text = carData.Model;
                // Capacity is followed by a space and the localized kWh resource string, e.g. 75
                // becomes "75 " plus that string.
                MainCarBatteryCapacity.Text = carData.BatteryCapacity.ToString() + " " + CarsResources.kWh;
                MainCarRegNumber.Text = carData.RegNumber;

                // JSON round-trip copies CarData into Models.Car by matching property names, which
                // yields the ImageUrl used for the image.
                Car car = JsonConvert.DeserializeObject<Models.Car>(JsonConvert.SerializeObject(carData));
                ImageMainCar.Source = car.ImageUrl;
            }
        }

        public void SetStaticLabels()
        {
            LabelElectricCar.Text = CarsResources.ElectricCars;
            LabelAddElectricCar.Text = CarsResources.AddElectricCar;
            FullCharge.Text = ChargingResource.FullChargeLabel;
        }

        protected async override void OnAppearing()
        {
            // To optimise AllCars request - should load it once in App
            if (App.AllCarsImage.Count == 0)
            {
                // The catalog is fetched only while App.AllCarsImage is empty; an empty server
                // reply leaves it empty, so the request repeats on the next appearance.
                App.AllCarsImage = JsonConvert.DeserializeObject<System.Collections.Generic.List<CarBaseInfo>>(await App.DataManager.GetCars(false));
            }

            // Marks menu entry 2 as active in the master page.
            App.MasterCommonPage.SetActiveMenuItem(2);
            // RefreshData is called here and again at the end of this method; both calls are async
            // void, so two fetches can run at the same time.
            RefreshData();

            // Removing before adding keeps exactly one handler however often the page appears; the
            // direct call shows the current state without waiting for an event.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();

            NotSelected.Text = ChargingResource.ElectricCarNotSelected;

            // These flags use the cached car count; InfoMainCar recomputes them once RefreshData
            // has fresh data.
            NoCars.IsVisible = App.CustomerData.Cars.Count == 0;
            FullChargeNoCar.Text = ChargingResource.FullChargeLabel;
            EditButton.IsVisible = App.CustomerData.Cars.Count != 0;
            NoCarsStack.IsVisible = App.CustomerData.Cars.Count != 0;
            EditButton.IsEnabled = App.CustomerData.Cars.Count != 0;
            StackMainCar.IsVisible = App.CustomerData.Cars.Count != 0;
            CarImg.IsVisible = App.CustomerData.Cars.Count == 0;
            SplitRow.IsVisible = App.CustomerData.Cars.Count != 0;



            // Adaptivness
            var width = DeviceDisplay.MainDisplayInfo.Width; // Device*
            var devName = DeviceInfo.Name;
            var carsCount = App.CustomerData.Cars.Count;
            // These sizes are for small screens
            // It doesn't depend on cars number

            if (width<800)
            {
                // Width here is in physical pixels.
                Row2.Height = new GridLength(50, GridUnitType.Absolute);
                Row5.Height = new GridLength(20, GridUnitType.Absolute);
                NoCarsStack.Margin = new Thickness(0);
            }

            // medium screens
            if (width<1200 )
            {
                // These checks are not exclusive: a width below 800 also passes this one. For
                // example, width 750 ends with Row2 = 40 and Row5 = 25, and only the zero margin
                // from the first block remains.
                Row2.Height = new GridLength(40, GridUnitType.Absolute);
                Row5.Height = new GridLength(25, GridUnitType.Absolute);
            }
            // big screens
            if (width == 1242)
            {
                // Exact match on a 1242 x 2208 display. Width 1242 skips both earlier blocks, so
                // only these values apply.
                var height = DeviceDisplay.MainDisplayInfo.Height;
                if (height == 2208)
                {
                    
                    FullCharge.FontSize = 12;
                    NoCarsStack.Margin = new Thickness(0, 40, 0, 0);
                    Row2.Height = new GridLength(40, GridUnitType.Absolute);
                    Row5.Height = new GridLength(20, GridUnitType.Absolute);
                }

               
            }

            if (width == 1125)
            {
                // For 1125 x 2436 the medium block has already run, so this block only changes
                // Row5 from 25 to 20.
                var height = DeviceDisplay.MainDisplayInfo.Height;
                if (height == 2436)
                {

                    Row2.Height = new GridLength(40, GridUnitType.Absolute);
                    Row5.Height = new GridLength(20, GridUnitType.Absolute);
                }
               
            }

            if (Device.RuntimePlatform == "Android")
            {
                // On Android the margin is reset to zero, overriding any size-specific margin set
                // above.
                NoCarsStack.Margin = new Thickness(0); 
            }

            SetStaticLabels();

            RefreshData();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops a hidden page from querying sessions and updating its badge.
            App.ChargingSessionsUpdated -= App_ChargingSessionsUpdated;
            base.OnDisappearing();
        }

        private async void App_ChargingSessionsUpdated()
        {
            try
            {
                // The badge shows the number of live sessions. Its colour comes from the first
                // session: purple when a reservation start is set, yellow when an idle start is
                // set, and otherwise the previous colour stays.
                var liveSessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);

                if (liveSessions.Count > 0)
                {
                    ActiveSessionLayout.IsVisible = true;
                    ActiveSessionsButtonBadge2.Text = liveSessions.Count.ToString();

                    var liveSession = liveSessions.First();

                    ActiveSessionsButtonBadge2.IsVisible = true;

                    if (liveSession.ReservationStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#a558de");
                    }
                    else if (liveSession.IdleStartDate.HasValue)
                    {
                        ActiveSessionsButtonBadge2.BadgeColor = Color.FromHex("#FFBD2E");
                    }

                    return;
                }
                else if (liveSessions.Count <= 0)
                {
                    // No live sessions: the layout and the badge are hidden and the badge text is
                    // set to the count.
                    ActiveSessionLayout.IsVisible = false;
                    ActiveSessionsButtonBadge2.IsVisible = false;
                    ActiveSessionsButtonBadge2.Text = liveSessions.Count.ToString();
                }
            }
            catch (Exception e)
            {
                // Failures are reported to App Center and swallowed, leaving the badge as it was.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        private async void RefreshData()
        {
            // Calls the base page's OnAppearing, not this class's override, so the setup in
            // OnAppearing does not run again.
            base.OnAppearing();

            try
            {
                string carsStr = await App.DataManager.GetCars(false);
                allCars = JsonConvert.DeserializeObject<System.Collections.Generic.List<Norrivio.Chargers.BackendCommon.CarBaseInfo>>(carsStr);

                // Get Electric Car Data
                Norrivio.Chargers.BackendCommon.CustomerData customerData = await App.DataManager.GetCustomerDataLongPolling(App.CustomerData.Id, "first");
                // A null reply keeps the current App.CustomerData.
                if (customerData != null)
                {
                    App.CustomerData = customerData;

                    App.CustomerData.Cars = customerData.Cars;
                    if (App.CustomerData?.Cars != null)
                    {
                        // Round-trip into Models.Car gives the list its own copies instead of the
                        // shared CarData objects.
                        ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
                    }
                }

                // Stops the pull-to-refresh spinner once the fetch succeeds.
                refreshView.IsRefreshing = false;
            }
            catch (Exception error)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(error);
            }
            // Runs even when the fetch threw, so the list and header still reflect whatever
            // App.CustomerData holds.
            ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
            InfoMainCar();
        }

        /// <summary>
        /// Catalog of car models, replaced on each RefreshData.
        /// </summary>
        System.Collections.Generic.List<Norrivio.Chargers.BackendCommon.CarBaseInfo> allCars = new System.Collections.Generic.List<Norrivio.Chargers.BackendCommon.CarBaseInfo>();

        private async System.Threading.Tasks.Task<bool> ChangeCustomerData()
        {
            // The save is run through App.RunTaskWithDelay with this page's Navigation; callers
            // use the returned flag to decide whether to keep or undo their local change.
            return await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(App.CustomerData, false), this.Navigation);
        }

        async void ListViewCars_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // App.IsClickDelayed drops taps that follow too quickly after a previous one.
            if (App.IsClickDelayed())
            {
                return;
            }

            if (e.SelectedItem != null)
            {
                var car = (Norrivio.Chargers.BackendCommon.CarData)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;

                // Choosing the car that is already the default does nothing and asks nothing.
                if (App.CustomerData.DefaultCarId != null &&
                    car.Id == App.CustomerData.DefaultCarId)
                {
                    return;
                }

                if (await DisplayAlert(null, CarsResources.ChooseCarCurrent + "?", CarsResources.Yes, CarsResources.No))
                {
                    // The old id is kept so the local change can be undone if the server rejects
                    // it.
                    var oldId = App.CustomerData.DefaultCarId;

                    App.CustomerData.DefaultCarId = car.Id;

                    if (await ChangeCustomerData())
                    {
                        ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
                        InfoMainCar();
                    }
                    else
                    {
                        App.CustomerData.DefaultCarId = oldId;
                    }
                }

            }
        }

        private async void ButtonAdd_Clicked(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
            {
                return;
            }

            await App.PushAsync(new CarsEditPage());
        }

        private async void RemoveCell_Tapped(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext is the car shown in that row.
            var carData = (Norrivio.Chargers.BackendCommon.CarData)((Xamarin.Forms.Grid)sender).BindingContext;


            if (await DisplayAlert(null, CarsResources.DeleteCar + "?", CarsResources.Yes, CarsResources.No))
            {
                if (await
                    App.RunTaskWithDelay(App.DataManager.RemoveCarData(carData), this.Navigation))
                {
                    // The car is removed locally only after the server reports that the deletion
                    // succeeded.
                    App.CustomerData.Cars.RemoveAll(c => c.Id == carData.Id);
                    // When the deleted car was the default and others remain, the first remaining
                    // car becomes the default and is saved. Example: cars A, B, C with default B;
                    // deleting B makes A the default.
                    if (App.CustomerData.DefaultCarId == carData.Id && App.CustomerData.Cars.Count > 0 &&
                        App.CustomerData.DefaultCarId != -1)
                    {
                        App.CustomerData.DefaultCarId = App.CustomerData.Cars.First().Id;

                        await ChangeCustomerData();
                        InfoMainCar();
                        //cannot remove defaultCar field and movie on the next valid carsdata with change customerData
                    }
                    else if (App.CustomerData.Cars.Count == 0)
                    {
                        // With no cars left, the default is cleared to null and saved.
                        App.CustomerData.DefaultCarId = null;
                        await ChangeCustomerData();
                    };
                    ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
                    NoCars.IsVisible = App.CustomerData.Cars.Count == 0;
                    NoCarsStack.IsVisible = App.CustomerData.Cars.Count != 0;
                    StackMainCar.IsVisible = App.CustomerData.Cars.Count != 0;
                    CarImg.IsVisible = App.CustomerData.Cars.Count == 0;
                    EditButton.IsVisible = App.CustomerData.Cars.Count != 0;
                    EditButton.IsEnabled = App.CustomerData.Cars.Count != 0;
                }
            }
            // Runs even when the user cancels the deletion.
            SplitRow.IsVisible = App.CustomerData.Cars.Count != 0;
        }

        private async void ButtonBack_Tapped(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
            {
                return;
            }

            // Back button and left swipe (below) both pop the page, behind the same click guard.
            await App.PopAsync();
        }

        private async void OnSwipedLeft(object sender, EventArgs e)
        {
            if (App.IsClickDelayed())
            {
                return;
            }

            await App.PopAsync();
        }

        private async void EditCell_Tapped(object sender, EventArgs e)
        {
            // Opens the editor for the current default car, not for a tapped row; nothing opens
            // when no default car is found.
            Norrivio.Chargers.BackendCommon.CarData carData = App.CustomerData.Cars.Find(c => c.Id == App.CustomerData.DefaultCarId);

            if (carData != null)
            {
                await App.PushAsync(new CarsEditPage
                    (true, carData));
            }
        }
        private async void refreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // A longer 3000 ms guard keeps repeated pulls from starting overlapping requests.
                if (App.IsClickDelayed(3000))
                {
                    return;
                }

                Norrivio.Chargers.BackendCommon.CustomerData customerData = await App.DataManager.GetCustomerDataLongPolling(App.CustomerData.Id, "first");
                if (customerData != null)
                {
                    App.CustomerData = customerData;
                    if (App.CustomerData?.Cars != null)
                    {
                        ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
                        // Re-runs the whole OnAppearing setup: the catalog check, re-subscription,
                        // layout sizing and two more RefreshData calls.
                        OnAppearing();
                    }
                }

                refreshView.IsRefreshing = false;
            }
            catch (Exception error)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(error);
            }
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Any scroll stops the refresh indicator.
            refreshView.IsRefreshing = false;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("Car not selected clicked");
            // -1 marks "no car selected"; InfoMainCar then finds no match and shows the
            // not-selected state. RefreshData reloads afterwards whatever the save returned.
            App.CustomerData.DefaultCarId = -1;

            await ChangeCustomerData();
            RefreshData();
        }

        /// <summary>
        /// Same flow as ListViewCars_ItemSelected, but without the IsClickDelayed guard.
        /// </summary>
        public async void ListViewCars_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                var car = (Norrivio.Chargers.BackendCommon.CarData)e.Item;
                ((ListView)sender).SelectedItem = null;

                if (App.CustomerData.DefaultCarId != null &&
                    car.Id == App.CustomerData.DefaultCarId)
                {
                    return;
                }

                if (await DisplayAlert(null, CarsResources.ChooseCarCurrent + "?", CarsResources.Yes, CarsResources.No))
                {
                    var oldId = App.CustomerData.DefaultCarId;

                    App.CustomerData.DefaultCarId = car.Id;

                    if (await ChangeCustomerData())
                    {
                        ListViewCars.ItemsSource = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
                        InfoMainCar();
                    }
                    else
                    {
                        App.CustomerData.DefaultCarId = oldId;
                    }
                }

            }
        }

        private async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // JSON copy, so the filtering below does not alter the shared App.ChargingSessions
            // list.
            var session = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));

            // Drops sessions that have an idle tariff, are SessionDone and never entered an idle
            // period.
            session.RemoveAll(s =>
            {
                if (s.IdleTariffId != null)
                {
                    if (s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString())
                        return true;
                }
                return false;
            });

            // Exactly one remaining session opens its detail page directly; zero or several open
            // the sessions list through the main menu handler.
            if (session.Count == 1)
            {
                ChargingSessionData sessionData = session.FirstOrDefault();
                ChargingSessionStatusEnum status;
                // A null or unknown Status leaves the enum's zero value, which reaches the
                // matching case or else the default branch.
                Enum.TryParse(sessionData?.Status, out status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(sessionData));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(sessionData));
                        break;
                    default:
                        await App.PushAsync(new ChargingProcessView(sessionData));
                        break;
                }
            }
            else
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
        }
    }
}
