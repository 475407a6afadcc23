/*
 * Builds the page where a user sets up a charging session or a reservation for one port, before
 * payment. The constructor takes the port and flags for how the page was reached. It chooses the
 * reservation or the charging tariff, then fills the car picker from the customer's cars. It shows
 * or hides the mode buttons, price labels and payment areas by reservation flag, tariff price,
 * payment requirement and login state; later blocks override earlier ones. ListPayOption builds
 * the payment choices from login state, customer country and the station payment type passed to
 * the constructor.
 */
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Lottie.Forms;
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using Rg.Plugins.Popup.Extensions;
using Sharpnado.Shades;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using LanreDex.Helpers;
using LanreDex.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using XLabs;
using BadgeView.Shared;
using LanreDex.Models;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChargingModeView : ContentPage
	{
		CancellationTokenSource cancelUpdatePortData;
		IApplePayAuthorizer applePayAuthorizer;
		public ObservableCollection<CardsModelCarousel> CardsInfo { get; set; } = new ObservableCollection<CardsModelCarousel>();
		public CardsDataTemplate CardDataSelector { get; set; } = new CardsDataTemplate();
		/// <summary>
		/// The reservation session passed in by the caller; it stays null unless one is given.
		/// </summary>
		Norrivio.Chargers.BackendCommon.ChargingSessionData reservSession;
		CardsModelCarousel currentItem;
		TariffData currentTariff;
		ChargingMode chargingMode;
		Models.ChargingSession lastSession;
		NumberFormatInfo nfi;
		PortData selectedPort;
		/// <summary>
		/// Minutes entered for a reservation; the reservation branch resets it to 0 so entry starts
		/// empty.
		/// </summary>
		long curM;
		long curH;
		double curKw;
		double cost;
		string currency;
		string stationName;
		string stationPayType;
		Models.Station station;

		bool isCancelReservAndStartCharging;
		bool isReserv;
		bool isFromReserv;
		bool isFromMap;
		bool isNeedToShowModal;
		bool isNeedUpdateCars;
		/// <summary>
		/// Flags default to a plain charging start, and paymentType to "LiqPay". That default sends
		/// guests to the MonoPay and LiqPay card options in ListPayOption.
		/// </summary>
		public ChargingModeView(PortData selectedPort, bool isReserv = false, bool isFromReserv = false, bool isFromMap = false, bool isCancelReservAndStartCharging = false, Norrivio.Chargers.BackendCommon.ChargingSessionData reservSession = null, string paymentType = "LiqPay", Models.Station station = null)
		{
			Console.WriteLine("ChargingModeView");
			InitializeComponent();
			this.station = station;
			this.isCancelReservAndStartCharging = isCancelReservAndStartCharging;
			this.reservSession = reservSession;
			this.selectedPort = selectedPort;
			this.isReserv = isReserv;
			this.isFromReserv = isFromReserv;
			this.isFromMap = isFromMap;
			// Resets a shared App flag each time the page is built, so other code sees false until
			// something sets it again.
			App.isNeedUpdateCard = false;
            stationName = station.Name;

            // XAML bindings resolve against the selected port, not the page.
            BindingContext = this.selectedPort;
            this.stationPayType = paymentType;
            this.applePayAuthorizer = DependencyService.Get<IApplePayAuthorizer>();
            nfi = new CultureInfo("ru-RU").NumberFormat;
            if (isReserv)
            {
				currentTariff = this.selectedPort?.ReservationTariff;
				// Shows Free when the tariff price is 0 or missing, including when the port has no
				// reservation tariff at all; otherwise it shows the tariff's description.
				LabelPrice.Text = currentTariff?.Price == 0 || currentTariff?.Price == null ? ChargingResource.Free : currentTariff?.Description;
			}
			else
            {
				currentTariff = this.selectedPort?.Tariff;
				LabelPrice.Text = currentTariff?.Price == 0 || currentTariff?.Price == null ? ChargingResource.Free : currentTariff?.Description;
            }

            var mainCarId = App.CustomerData.DefaultCarId;
            // Round-trips the customer's cars through JSON to get a separate List of Models.Car
            // for the picker labels.
            var cars = JsonConvert.DeserializeObject<List<Models.Car>>(JsonConvert.SerializeObject(App.CustomerData.Cars));
            // Picker layout is: index 0 "not selected", then one entry per car in list order, then
            // a final "add car" entry.
            PickerChangeCar.Items.Add(ChargingResource.ElectricCarNotSelected);
            foreach (var car in cars)
            {
                PickerChangeCar.Items.Add(car.BrandAndModelAndYear + " | " + car.BatteryCapacity + " " + ChargingResource.kWh);

            }
            PickerChangeCar.Items.Add(CarsResources.AddElectricCar);

            // Maps the default car's list index to its picker index by adding 1 for the leading
            // entry. A default car at index 2 selects picker item 3. If no car matches, -1 falls
            // back to "not selected".
            int mainId = App.CustomerData.Cars.FindIndex(car => car.Id == mainCarId);
            if(mainId != -1)
                PickerChangeCar.SelectedIndex = mainId + 1;
            else
                PickerChangeCar.SelectedIndex = 0;

            EntryKW.IsReadOnly = true;

            EntryKW.TextColor = (Color)Application.Current.Resources["mainTextColor"];

            // A reservation is priced by time only, so the free and kWh choices and all three info
            // grids are hidden.
            if (isReserv)
            {
                ReserveInfo.IsVisible = true;
                // The 60-minute limit in this text is written into the string itself, not read
                // from the tariff.
                LabelReservLimit.Text = ChargingResource.MaxReservationTime + " " + ChargingResource.Reservation + " 60 " + ChargingResource.Minutes;
                LabelReservLimitValue.Text = MenuResource.DescriptionReserv;
                LabelSelectReserv.IsVisible = true;
                LabelSelectReserv.Text = ChargingResource.SelectReserveTime + ":";
                StackTimeCharging.IsVisible = true;
                StackKWCharging.IsVisible = false;
                StackFreeCharging.IsVisible = false;

                FreeChargers.IsVisible = false;
                shadowFreeChargers.IsVisible = false;
                TimeChargers.IsVisible = false;

                KWChargers.IsVisible = false;
                shadowKWChargers.IsVisible = false;

                GridInfoFree.IsVisible = false;
                GridInfoKwt.IsVisible = false;
                GridInfoTime.IsVisible = false;

                chargingMode = ChargingMode.Minute;
                SetCost();
                EntryMinutes.Placeholder = "00";
                curM = 0;
                // Only an explicit false marks the reservation free; a null PaymentReqired keeps
                // the price text set above.
                if (currentTariff?.PaymentReqired == false)
                    LabelPrice.Text = ChargingResource.Free;
                isNeedToShowModal = false;
            }
            else if (!isReserv)
            {
                LabelSelectReserv.IsVisible = true;
                LabelEnterKw.Text = ChargingResource.UnlimitCharge + ":";
                
                GridInfoFree.IsVisible = true;
                GridInfoTime.IsVisible = false;
                GridInfoKwt.IsVisible = false;

                TimeChargers_Grid.IsVisible = false;
                FreeChargers.BackgroundColor = Color.FromHex("#41A250");
                FreeChargers.TextColor = Color.FromHex("#FFFFFF");

                TimeChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];
                KWChargers.TextColor = (Color)Application.Current.Resources["mainTextColor"];



                TimeChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
                KWChargers.BackgroundColor = (Color)Application.Current.Resources["personalButtonBackground"];
                TimeChargers.BorderWidth=0;
                KWChargers.BorderWidth=0;
                FreeChargers.BorderWidth = 2;
                KWChargers.Opacity=0.7;
                FreeChargers.Opacity = 1;
                FreeChargers.FontAttributes = FontAttributes.Bold;

                // A non-reservation page starts in open (unlimited) charge mode, with the Free
                // button styled as selected and the other two dimmed.
                chargingMode = ChargingMode.OpenCharge;
                ChargeModeChanged();
                // Unlike the reservation branch, a null PaymentReqired counts as not required
                // here, so the kWh option and a zero value are shown.
                if (currentTariff?.PaymentReqired != true)
                {
                    KWChargers_Grid.IsVisible = true;
                    shadowKWChargers.IsVisible = true;
                    LabelPrice.Text = ChargingResource.Free;
                    // Computes the currency name inline because the currency field is only
                    // assigned further down. An unparsable or missing currency falls back to UAH.
                    LabelValue.Text = $"0,00 {App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage)}";
                }
            }
            if (currentTariff?.Price == 0)//если порт гостевой (не требует оплаты)
            {
                PickerChangeCar.IsVisible = false;
                LabelCarInfo.IsVisible = false;
                carouselStack.IsVisible = false;
                LabelPayment.IsVisible = false;
                GridButtonNext.IsVisible = true;
                PaymentGrid.IsVisible = false;
                ShadowPayGrid.IsVisible = false;
                GuestAndFreePayment.IsVisible=true;
                ButtonNextGuest.Text = ChargingResource.Start;
                LabelPrice.Text = ChargingResource.Free;
            }
            currency = App.ParseEnum<CurrencyEnum>(currentTariff?.Currency, CurrencyEnum.UAH).GetTranslation(App.DataManager.CurrentLanguage);
            // Runs after the free-port block, so for a user who is not logged in the payment grid
            // and carousel are shown again even on a zero-price port.
            if (!App.DataManager.IsLoggedIn)
            {

                PickerChangeCar.IsVisible = false;
                LabelCarInfo.IsVisible = false;
                carouselStack.IsVisible = true;
                LabelPayment.IsVisible = true;
                GridButtonNext.IsVisible = true;
                PaymentGrid.IsVisible = true;
                ShadowPayGrid.IsVisible = true;
                GuestAndFreePayment.IsVisible=false;
                ButtonNextGuest.Text = ChargingResource.Start;
            }
            else
            {
                PickerChangeCar.IsVisible = true;

                LabelCarInfo.IsVisible = true;
            }
            // Runs again after the visibility changes above, so the mode-dependent state matches
            // the final layout.
            ChargeModeChanged();
            // A missing tariff or price compares as not equal to 0, so the carousel is still built
            // in that case.
            if (currentTariff?.Price != 0)
            {
                SetCarousel();
            }

            cancelUpdatePortData = new CancellationTokenSource();
            // Overwrites any earlier value text with a zero amount in the resolved currency.
            LabelValue.Text = $"0,00 {currency}";

            SetStaticLabels();
        }

        /// <summary>
        /// Returns the assembly that defines App; it is looked up again on each get.
        /// </summary>
        public Assembly SvgAssembly
        {
            get { return typeof(App).GetTypeInfo().Assembly; }
        }

        /// <summary>
        /// Builds a new list on each get; order decides how the options are listed, with accounts
        /// before card payment.
        /// </summary>
        public List<Models.PayOption> ListPayOption
        {
            get
            {
                List<Models.PayOption> payOptions;
                if (App.DataManager.IsLoggedIn == false)
                {
                    // Compares against the enum member's name, so paymentType must match that
                    // spelling exactly to select GPWebpay.
                    if (stationPayType == PaymentServiceEnum.GPWebpay.ToString())
                    {
                        payOptions = new List<Models.PayOption>
                        {
                            new Models.PayOption(OptionType.GPWebpay, ChargingResource.PayByCard, "GPWebpay")
                        };
                    }
                    else
                    {
                        // Guests on any other payment type get two card options: MonoPay first,
                        // then LiqPay.
                        payOptions = new List<Models.PayOption>
                        {
                            new Models.PayOption(OptionType.WriteCard4, ChargingResource.PayByCard, "MonoPay")
                        };
                        payOptions.Add(new Models.PayOption(OptionType.WriteCard, ChargingResource.PayByCard, "LiqPay"));
                    }
                }
                else
                {
                    // Logged-in customers whose country matches SK pay by card through GPWebpay;
                    // all others get MonoPay and LiqPay.
                    if (App.CustomerData.Country == CountryEnum.SK.ToString())
                    {
                        payOptions = new List<Models.PayOption>
                        {
                            new Models.PayOption(OptionType.MainAccount, ChargingResource.PrimaryAccount, App.MainAcc?.AvailableAmountStr)
                        };
                        // The bonus account is offered only with a positive balance; a null bonus
                        // account makes the comparison false and skips it.
                        if (App.BonusAcc?.AvailableAmount > 0)
                        {
                            payOptions.Add(new Models.PayOption(OptionType.BonusAccount, ChargingResource.BonusAccount, App.BonusAcc?.AvailableAmountStr));
                        }
                        payOptions.Add(new Models.PayOption(OptionType.GPWebpay, ChargingResource.PayByCard, "GPWebpay"));
                    }
                    else
                    {
                        payOptions = new List<Models.PayOption>
                    {
                        new Models.PayOption(OptionType.MainAccount, ChargingResource.PrimaryAccount, App.MainAcc?.AvailableAmountStr)
                    };
                        if (App.BonusAcc?.AvailableAmount > 0)
                        {
                            payOptions.Add(new Models.PayOption(OptionType.BonusAccount, ChargingResource.BonusAccount, App.BonusAcc?.AvailableAmountStr));
                        }
                        payOptions.Add(new Models.PayOption(OptionType.WriteCard4, ChargingResource.PayByCard, "MonoPay"));
                        payOptions.Add(new Models.PayOption(OptionType.WriteCard, ChargingResource.PayByCard, "LiqPay"));
                    }
                }
                return payOptions;
            }
        }
    }
}
