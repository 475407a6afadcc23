/*
 * Holds the app-wide static state of the current customer or guest, and runs the background loops
 * that keep it current. OnStart builds the DataManager from saved or guest cookies. When a login
 * is saved, it loads the customer and pushes the main menu over the login page. Four loops run
 * independently: customer long-polling, station long-polling, position sampling and one poll per
 * charging session. Each loop has its own CancellationTokenSource, writes into the static
 * collections and signals pages through static events or the CustomerData setter. The navigation
 * helpers all act on Current.MainPage.Navigation, and RunTaskWithDelay wraps backend calls with a
 * timeout and the not-responding screen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Services;
using LanreDex.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace LanreDex
{
    /// <summary>
    /// The application: shared state of the signed-in (or guest) customer, navigation helpers
    /// and the background loops that keep stations and charging sessions fresh.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The backend address is a setting: LANREDEX_BACKEND, else this machine's stand-in.
        /// </summary>
        public static string BackendUrl => Environment.GetEnvironmentVariable("LANREDEX_BACKEND") ?? "http://127.0.0.1:5080";

        public static DataManager DataManager { get; set; }
        /// <summary>
        /// Built once, when the type is first used, and shared by every page; unlike DataManager it
        /// is not rebuilt in OnStart.
        /// </summary>
        public static MapManager MapManager { get; } = new MapManager(new RestService("https://maps.googleapis.com"));
        public static CardsManager CardsManager { get; set; }

        /// <summary>
        /// Starts as an empty customer with UAH as default currency, so the account getters have
        /// something to read before anyone signs in; ClearStaticProperties resets to the same
        /// value.
        /// </summary>
        static CustomerData customerData = NewCustomerData();

        /// <summary>
        /// Setting it tells the pages that show balances ("Accounts") and favourites.
        /// </summary>
        public static CustomerData CustomerData
        {
            get => customerData;
            set
            {
                // The favourite count is taken before the swap so the event fires only when the
                // count differs: 3 favourites replaced by another 3 raise nothing, 3 to 4 raise
                // it.
                int favorites = customerData?.Favorites?.Count ?? 0;
                customerData = value;
                // "Accounts" is raised on every assignment, even when the same object is assigned
                // again.
                PropertyChanged?.Invoke(Current, new PropertyChangedEventArgs("Accounts"));
                if ((value?.Favorites?.Count ?? 0) != favorites)
                {
                    FavoriteStationNumberChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Each read returns a new detached copy (see GetAccount), so changing MainAcc or BonusAcc
        /// does not change CustomerData.
        /// </summary>
        public static CustomerAccount MainAcc => GetAccount("Main");
        public static CustomerAccount BonusAcc => GetAccount("Bonus");
        public static List<Card> Cards { get; set; } = new List<Card>();
        public static List<RFIDData> RFIDs { get; set; } = new List<RFIDData>();
        public static List<Notifications> Notifications { get; set; } = new List<Notifications>();
        public static List<CarBaseInfo> AllCarsImage { get; set; } = new List<CarBaseInfo>();
        public static FilterSettings FilterSettings { get; set; } = NewFilterSettings();
        public static Xamarin.Forms.GoogleMaps.Position? CurrentPosition { get; set; }
        public static string DeviceToken { get; } = string.Empty;
        public static string currTheme { get; set; }
        public static Xamarin.Forms.MasterCommonPage MasterCommonPage { get; set; }

        /// <summary>
        /// Concurrent because the station loop writes from a worker thread while pages read on the
        /// main thread.
        /// </summary>
        public static IDictionary<long, Station> AllStations { get; } = new ConcurrentDictionary<long, Station>();
        public static ConcurrentQueue<ChargingSessionData> ChargingSessions { get; set; } = new ConcurrentQueue<ChargingSessionData>();
        public static List<ChargingSession> LastChargingSessions { get; set; }
        public static ICollection<long> EndShowedChargingSessions { get; } = new HashSet<long>();
        /// <summary>
        /// One source per charging session being followed; a key that is present means a loop for
        /// that session is already running, which RunUpdateChargingSessionsTask relies on.
        /// </summary>
        public static IDictionary<long, CancellationTokenSource> CancelUpdatingChargingSession { get; } = new ConcurrentDictionary<long, CancellationTokenSource>();
        public static CancellationTokenSource CancelGettingAllStation { get; set; }

        public static IDictionary<string, bool> CustomersSex => new Dictionary<string, bool> { { Res.PersonalDataResource.Male, true }, { Res.PersonalDataResource.Female, false } };
        public static IDictionary<string, CountryEnum> CustomersCountries => new Dictionary<string, CountryEnum> { { Res.PersonalDataResource.Ukraine, CountryEnum.UA }, { Res.MenuResource.Slovakia, CountryEnum.SK } };

        public static bool isGetFirst { get; set; }
        public static bool isNeedUpdateCard { get; set; }
        public static bool IsApplicationSleeping { get; set; }
        public static bool IsApplicationAfterResume { get; set; }
        public static bool IsStationsChanged { get; set; }
        public static bool IsLocationPermissionExists { get; set; } = true;
        public static bool IsReportsFromMainMenu { get; set; }
        public static bool WasCultureChanged { get; set; }
        public static bool IsNearestStationsSettingsUpdated { get; set; }
        public static bool IsNoInternetPageExist { get; set; }
        public static bool IsShowingLoadingPage { get; set; }
        public static bool IsTransitionFromLoadingPage { get; set; }
        public static bool IsUnauthorized { get; set; }
        public static bool IsGettingCustomerData { get; set; }
        public static bool Traffic { get; set; }

        public static event Action ChargingSessionsUpdated;
        public static event Action<bool> StationsUpdated;
        public static event Action FavoriteStationNumberChanged;
        /// <summary>
        /// A static event that hides Application's instance PropertyChanged; listeners must
        /// subscribe to App.PropertyChanged, and the sender is Current.
        /// </summary>
        public static new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// MinValue means the first click is never treated as delayed.
        /// </summary>
        static DateTime lastClick = DateTime.MinValue;
        static CancellationTokenSource positionCancel;
        static CancellationTokenSource customerCancel;

        public App()
        {
            InitializeComponent();
            // With nothing stored the default is en; its name is parsed back to the enum by
            // SetLanguage.
            SetLanguage(GetProperty("Language", LanguageEnum.en).ToString());
            SettingsView.CurrTheme = GetProperty("Theme", SettingsView.Theme.Black);
            SettingsView.SetTheme(SettingsView.CurrTheme);
            // A placeholder page until OnStart replaces MainPage.
            MainPage = new StartView();
        }

        protected override async void OnStart()
        {
            var credentials = DependencyService.Get<ICredentialsManager>();
            // A saved login selects its cookies, otherwise the guest cookies; if no
            // ICredentialsManager is registered, both are null and DataManager gets null cookies.
            var cookies = credentials?.Login != null ? credentials.Cookies : credentials?.GuestCookies;
            DataManager = new DataManager(BackendUrl, cookies);
            // The map's pin images are drawn over these markers.
            await Station.InitializeMarkers();
            // The login page is always the root, so a restored session pushes the menu on top of
            // it, and popping to the root returns to login.
            MainPage = new TransitionNavigationPage(new LoginPage(false));
            if (credentials?.Login == null)
            {
                return;
            }
            // Saved credentials restore the session and skip the login page.
            IsGettingCustomerData = true;
            try
            {
                var customer = await DataManager.GetCustomerData();
                // A null customer or a failed call leaves the user on the login page.
                if (customer != null)
                {
                    CustomerData = customer;
                    DataManager.IsLoggedIn = true;
                    SetLanguage(customer.Language);
                    RFIDs = customer.RFIDs ?? new List<RFIDData>();
                    await PushAsync(new MainMenuView());
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsGettingCustomerData = false;
            }
        }

        protected override void OnSleep()
        {
            IsApplicationSleeping = true;
        }

        protected override void OnResume()
        {
            IsApplicationSleeping = false;
            IsApplicationAfterResume = true;
        }

        static CustomerData NewCustomerData() => new CustomerData { DefaultCurrency = CurrencyEnum.UAH.ToString() };

        static FilterSettings NewFilterSettings()
        {
            var filter = new FilterSettings();
            filter.Initialize();
            return filter;
        }

        /// <summary>
        /// Takes the first account of that type, or a blank AccountData of that type when there is
        /// none. The JSON round trip converts it to CustomerAccount by matching property names and
        /// returns a copy that is never null.
        /// </summary>
        static CustomerAccount GetAccount(string accountType)
        {
            var account = CustomerData?.Accounts?.Find(a => a.AccountType == accountType);
            return JsonConvert.DeserializeObject<CustomerAccount>(JsonConvert.SerializeObject(account ?? new AccountData { AccountType = accountType }));
        }

        #region Navigation

        static INavigation MainNavigation => Current.MainPage.Navigation;

        public static Task PushAsync(Page page) => MainNavigation.PushAsync(page);

        public static Task PopAsync() => MainNavigation.PopAsync();

        public static async Task PopToPage(Type pageType)
        {
            // Compares exact runtime types, so subclasses do not match. Pops without animation
            // until the top page matches or only the root is left; a type missing from the stack
            // pops to the root. For example, [Login, MainMenu, Refill] with MainMenuView pops
            // once.
            while (MainNavigation.NavigationStack.Count > 1 && MainNavigation.NavigationStack.Last().GetType() != pageType)
            {
                await MainNavigation.PopAsync(false);
            }
        }

        /// <summary>
        /// Pops back to the main menu and shows page as its detail.
        /// </summary>
        public static async Task PopToMainMenuPage(Page page)
        {
            await PopToPage(typeof(MainMenuView));
            // Without a master page it only pops.
            if (MasterCommonPage != null)
            {
                MasterCommonPage.Detail = GetNavigationPage(page);
            }
        }

        public static bool OpenMainMenu()
        {
            if (MasterCommonPage != null)
            {
                MasterCommonPage.IsPresented = true;
            }
            // Returns true whether or not a master page is set.
            return true;
        }

        /// <summary>
        /// The navigation page that holds page: its own one when it has one, else a new one with
        /// page as its root.
        /// </summary>
        public static TransitionNavigationPage GetNavigationPage(Page page)
        {
            // Checks in order: the page itself, then its parent, and only then wraps it in a new
            // navigation page.
            return page as TransitionNavigationPage ?? page.Parent as TransitionNavigationPage ?? new TransitionNavigationPage(page);
        }

        /// <summary>
        /// Despite the name, the task completes only after the action has run on the main thread.
        /// </summary>
        public static Task BeginInvokeOnMainThreadAsync(Action action) => Device.InvokeOnMainThreadAsync(action);

        public static Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func);

        #endregion

        #region Helpers

        /// <summary>
        /// True when the previous click came less than ms ago; the caller then ignores the click.
        /// </summary>
        public static bool IsClickDelayed(int ms = 500)
        {
            var now = DateTime.Now;
            // Ignored clicks do not restart the window. With the default 500, clicks at 0, 300 and
            // 600 ms give accepted, ignored, accepted, because lastClick stays at 0. The state is
            // shared by every caller.
            if ((now - lastClick).TotalMilliseconds < ms)
            {
                return true;
            }
            lastClick = now;
            return false;
        }

        /// <summary>
        /// Awaits a backend call for at most delay ms. When the server cannot be reached or does
        /// not answer in time, the "server is not responding" screen shows (or message as a toast)
        /// and the default value comes back; an error the server answers gives the default value alone.
        /// </summary>
        public static async Task<T> RunTaskWithDelay<T>(Task<T> task, INavigation navigation = null, int? delay = null, string message = null, CancellationToken token = default)
        {
            try
            {
                // The timeout defaults to 30000 ms. Cancelling token ends the delay early, so
                // WhenAny returns and the next check throws OperationCanceledException to the
                // caller instead of showing a screen.
                var limit = Task.Delay(delay ?? 30000, token);
                if (await Task.WhenAny(task, limit) == task)
                {
                    // Rethrows the task's own exception into the catches below; exceptions other
                    // than the two caught types propagate.
                    return await task;
                }
                // On a plain timeout this does not throw and control falls through to the
                // not-responding screen; the backend task is left running.
                token.ThrowIfCancellationRequested();
            }
            catch (HttpRequestException ex)
            {
                Crashes.TrackError(ex);
            }
            catch (RestException ex)
            {
                // The server answered with an error: the caller handles the default result.
                Crashes.TrackError(ex);
                return default(T);
            }
            // Reached on timeout or on HttpRequestException.
            await ShowServerNotResponding(navigation, message);
            return default(T);
        }

        public static async Task RunTaskWithDelay(Task task, INavigation navigation = null, int? delay = null, string message = null, CancellationToken token = default)
        {
            // The continuation rethrows the original exception through GetResult, so
            // HttpRequestException and RestException still reach the typed catches; its bool
            // result is discarded.
            await RunTaskWithDelay(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }), navigation, delay, message, token);
        }

        static async Task ShowServerNotResponding(INavigation navigation, string message)
        {
            // A message replaces the full screen with a toast. Otherwise the loading popup is
            // pushed unless the no-internet screen is already up.
            if (!string.IsNullOrEmpty(message))
            {
                Toast.ToastShort(navigation ?? MainNavigation, message);
            }
            else if (!IsNoInternetPageExist)
            {
                IsShowingLoadingPage = true;
                // Marshalled to the main thread because backend calls often finish on worker
                // threads.
                await Device.InvokeOnMainThreadAsync(() => MainNavigation.PushPopupAsync(new LoadingPage(true)));
            }
        }

        /// <summary>
        /// Shows the "no internet" screen when the device is offline; a server that does not
        /// answer shows up on the next backend call instead.
        /// </summary>
        public static async Task CheckInternetConnection()
        {
            // Only IsNoInternetPageExist prevents stacking popups; this method sets
            // IsShowingLoadingPage but not that flag.
            if (!IsNoInternetPageExist && Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                IsShowingLoadingPage = true;
                await MainNavigation.PushPopupAsync(new LoadingPage(false));
            }
        }

        public static async Task CheckConnectionAsync(string caller)
        {
            await CheckInternetConnection();
        }

        public static T? ParseEnum<T>(string value, T? defaultValue = null) where T : struct, Enum
        {
            // Parsing ignores case, so "EN" gives en; an unknown name gives defaultValue (null
            // unless given). Enum.TryParse also accepts numeric strings, even ones outside the
            // declared values.
            return Enum.TryParse(value, true, out T result) ? result : defaultValue;
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Application.Properties hold each value as JSON, so any type comes back as stored.
        /// </summary>
        public static T GetProperty<T>(string key, T defaultValue = default(T))
        {
            try
            {
                // Only string entries are deserialized; any other stored type, a missing key or a
                // null Current gives defaultValue.
                if (Current != null && Current.Properties.TryGetValue(key, out object value) && value is string json)
                {
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return defaultValue;
        }

        public static void SetProperty(string key, object value)
        {
            Current.Properties[key] = JsonConvert.SerializeObject(value);
            // The save is started but not awaited, so the value is in memory immediately and on
            // disk later.
            Current.SavePropertiesAsync();
        }

        public static void SetLanguage(string lang)
        {
            var language = ParseEnum<LanguageEnum>(lang);
            // An unrecognised language string changes nothing, neither the stored value nor the
            // cultures.
            if (language == null)
            {
                return;
            }
            SetProperty("Language", language);
            if (CustomerData != null)
            {
                CustomerData.Language = language.ToString();
            }
            // The enum name is used as the culture name, so every LanguageEnum member must be a
            // valid culture identifier.
            var culture = new CultureInfo(language.ToString());
            Resource.Culture = culture;
            Res.ChargingResource.Culture = culture;
            Res.MenuResource.Culture = culture;
            Res.PersonalDataResource.Culture = culture;
            Res.ReportsResource.Culture = culture;
            Res.BankCardsResource.Culture = culture;
            Res.PaymentArchiveResource.Culture = culture;
            Res.CarsResources.Culture = culture;
            Res.MapResource.Culture = culture;
            if (DataManager != null)
            {
                // The cast is safe here because null returned early above.
                DataManager.CurrentLanguage = (LanguageEnum)language;
            }
        }

        public static void InitCards()
        {
            // Reads CustomerData at the moment of the call, so call it after CustomerData is set;
            // each call builds a fresh CardsManager.
            CardsManager = new CardsManager(CustomerData);
            Cards = CardsManager.Cards?.ToList() ?? new List<Card>();
            // MainCardNumber is static on Card and becomes empty rather than null when there is no
            // main card.
            Card.MainCardNumber = CardsManager.MainCardNumber ?? string.Empty;
        }

        /// <summary>
        /// Drops what the signed-out customer left behind.
        /// </summary>
        public static void ClearStaticProperties()
        {
            // Cancels every session loop. Each loop still runs its own Remove on exit, which is
            // harmless after the Clear below.
            foreach (var cancel in CancelUpdatingChargingSession.Values)
            {
                cancel.Cancel();
            }
            CancelUpdatingChargingSession.Clear();
            customerCancel?.Cancel();
            // Raises the CustomerData events. The station and position loops and AllStations are
            // left untouched.
            CustomerData = NewCustomerData();
            ChargingSessions = new ConcurrentQueue<ChargingSessionData>();
            LastChargingSessions = null;
            Cards = new List<Card>();
            RFIDs = new List<RFIDData>();
            Notifications = new List<Notifications>();
        }

        /// <summary>
        /// Long-polls the signed-in customer's data, so that CustomerData (balances, favourites)
        /// follows the server until the customer signs out.
        /// </summary>
        public static void RunUpdateCustomerDataTask()
        {
            // Cancelling the previous source ensures only the newest loop keeps applying results.
            customerCancel?.Cancel();
            customerCancel = new CancellationTokenSource();
            var token = customerCancel.Token;
            Task.Run(async () =>
            {
                string marker = "first";
                // The loop also ends by itself once DataManager.IsLoggedIn turns false.
                while (!token.IsCancellationRequested && DataManager.IsLoggedIn)
                {
                    try
                    {
                        // "first" asks for the data at once; each later call passes "next".
                        // CustomerData.Id is read again on every round.
                        var customer = await DataManager.GetCustomerDataLongPolling(CustomerData.Id, marker);
                        marker = "next";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Checked again on the main thread so a reply that arrives after
                            // sign-out or restart is dropped.
                            if (customer != null && !token.IsCancellationRequested && DataManager.IsLoggedIn)
                            {
                                CustomerData = customer;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        // The empty continuation swallows the delay's cancellation, so the loop
                        // reaches its condition and exits instead of throwing.
                        await Task.Delay(5000, token).ContinueWith(t => { });
                    }
                }
            }).Forget();
        }

        #endregion

        #region Stations

        public static async Task<IEnumerable<Station>> GetAllStations()
        {
            // Fetches only when the cache is empty, with one "first" call; otherwise it returns
            // the live Values view that the station loop keeps filling.
            if (AllStations.Count == 0)
            {
                UpdateStations(await DataManager.GetAllStationsLongPolling("first", CancelGettingAllStation?.Token, true, true));
            }
            return AllStations.Values;
        }

        static bool UpdateStations(IEnumerable<StationData> stations)
        {
            bool changes = false;
            // Stations missing from a reply are never removed; only ids that are present are added
            // or replaced.
            foreach (var data in stations ?? Enumerable.Empty<StationData>())
            {
                var station = new Station();
                station.CopyParams(data);
                // Compared before the overwrite below. A new id, or one whose serialized Station
                // differs, counts as a change; an identical station does not.
                changes |= !AllStations.TryGetValue(data.Id, out var old) || JsonConvert.SerializeObject(old) != JsonConvert.SerializeObject(station);
                AllStations[data.Id] = station;
            }
            // Sticky: this method only sets IsStationsChanged and never clears it.
            IsStationsChanged |= changes;
            return changes;
        }

        /// <summary>
        /// Long-polls the station list until CancelGettingAllStation is cancelled.
        /// </summary>
        public static async Task SubscribeToAllStations()
        {
            // The token is captured once; with no source set it is None and the loop never stops.
            var token = CancelGettingAllStation?.Token ?? CancellationToken.None;
            string marker = "first";
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var stations = await DataManager.GetAllStationsLongPolling(marker, token, true, true);
                    // The next call continues from the marker DataManager keeps after this reply.
                    marker = DataManager.StationsMarker;
                    bool changes = UpdateStations(stations);
                    // Raised after every reply, including ones with no changes, which pass false.
                    Device.BeginInvokeOnMainThread(() => StationsUpdated?.Invoke(changes));
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    await Task.Delay(5000, token).ContinueWith(t => { });
                }
            }
        }

        /// <summary>
        /// The old loop exits at its next check because it captured the old token; the new one
        /// starts again from "first".
        /// </summary>
        public static void RestartLPForAllStations()
        {
            CancelGettingAllStation?.Cancel();
            CancelGettingAllStation = new CancellationTokenSource();
            Task.Run(SubscribeToAllStations).Forget();
        }

        #endregion

        #region Position

        public static async Task GetCurrentPosition(int timeoutSeconds)
        {
            try
            {
                // WaitAsync throws TimeoutException after timeoutSeconds; it is tracked, and the
                // previous position stays.
                var position = await MapManager.GetCurrentPosition().WaitAsync(TimeSpan.FromSeconds(timeoutSeconds));
                // default(Position), that is (0,0), is treated as no fix and is not stored.
                if (position != default(Xamarin.Forms.GoogleMaps.Position))
                {
                    CurrentPosition = position;
                    SetProperty("CurrentPosition", CurrentPosition);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public static void RunUpdatePositionTask()
        {
            positionCancel?.Cancel();
            positionCancel = new CancellationTokenSource();
            var token = positionCancel.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    await GetCurrentPosition(10);
                    // With the 10 s position timeout, rounds start every 30 to about 40 seconds.
                    await Task.Delay(30000, token).ContinueWith(t => { });
                }
            }).Forget();
        }

        #endregion

        #region Charging sessions

        static void RaiseChargingSessionsUpdated()
        {
            // Fire-and-forget, unlike the awaited raise inside the session loop.
            Device.BeginInvokeOnMainThread(() => ChargingSessionsUpdated?.Invoke());
        }

        /// <summary>
        /// Loads the customer's active sessions and follows each of them.
        /// </summary>
        public static void RunUpdateChargingSessionsTask()
        {
            Task.Run(async () =>
            {
                try
                {
                    // A null reply becomes an empty list, which empties ChargingSessions below.
                    var sessions = await DataManager.GetActiveChargingSessions(CustomerData.Id) ?? new List<ChargingSessionData>();
                    // The pages hear of it only when the list itself changed: each menu appearance runs this.
                    bool changed = !sessions.Select(s => s.Id).SequenceEqual(ChargingSessions.Select(s => s.Id));
                    ChargingSessions = new ConcurrentQueue<ChargingSessionData>(sessions);
                    if (changed)
                    {
                        RaiseChargingSessionsUpdated();
                    }
                    foreach (var session in ChargingSessions)
                    {
                        if (!CancelUpdatingChargingSession.ContainsKey(session.Id))
                        {
                            // SubscribeChargingSessionById stores its key before its first await,
                            // so the key exists by the time Forget returns.
                            SubscribeChargingSessionById(session.Id).Forget();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }).Forget();
        }

        /// <summary>
        /// Reads a session every few seconds and keeps ChargingSessions up to date until it ends.
        /// </summary>
        public static async Task SubscribeChargingSessionById(long sessionId)
        {
            var cancel = new CancellationTokenSource();
            // A loop already following this id is cancelled, so one session has one loop.
            if (CancelUpdatingChargingSession.TryGetValue(sessionId, out var old))
            {
                old.Cancel();
            }
            CancelUpdatingChargingSession[sessionId] = cancel;
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    var session = await DataManager.GetChargingSession(sessionId);
                    // The fresh copy is appended after the others, so the order shifts: updating 3
                    // in [3, 7] gives [7, 3].
                    var others = ChargingSessions.Where(s => s.Id != sessionId).ToList();
                    // A null reply counts as ended, the same as SessionDone.
                    bool active = session != null && session.Status != ChargingSessionStatusEnum.SessionDone.ToString();
                    if (session != null)
                    {
                        others.Add(session);
                    }
                    ChargingSessions = new ConcurrentQueue<ChargingSessionData>(others);
                    // The pages see a finished session in its final state before it leaves the list.
                    await BeginInvokeOnMainThreadAsync(() => ChargingSessionsUpdated?.Invoke());
                    if (!active)
                    {
                        ForceEndChargingSession(sessionId);
                        // The session's payment has settled: the balances come fresh.
                        var customer = await DataManager.GetCustomerData();
                        Device.BeginInvokeOnMainThread(() => CustomerData = customer);
                        break;
                    }
                    // Set after every read of a session that is still active.
                    isGetFirst = true;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                // The delay uses the session's token; cancellation is swallowed so the loop ends
                // at its condition.
                await Task.Delay(3000, cancel.Token).ContinueWith(t => { });
            }
            CancelUpdatingChargingSession.Remove(sessionId);
        }

        public static void ForceEndChargingSession(long sessionId)
        {
            // Stops that session's loop; the loop removes its own dictionary entry when it exits.
            if (CancelUpdatingChargingSession.TryGetValue(sessionId, out var cancel))
            {
                cancel.Cancel();
            }
            ChargingSessions = new ConcurrentQueue<ChargingSessionData>(ChargingSessions.Where(s => s.Id != sessionId));
            RaiseChargingSessionsUpdated();
        }

        /// <summary>
        /// The indicator is shown only while sessions are queued, and only when the master page is
        /// a MainMenuView.
        /// </summary>
        public static void SetChargingSessionIndicatorVisible()
        {
            (MasterCommonPage as MainMenuView)?.ChangeAnimActiveSessionVisibility(ChargingSessions.Count > 0);
        }

        /// <summary>
        /// The customer's sessions of the last month, newest first, for "repeat last session".
        /// </summary>
        public static async Task GetLastSession()
        {
            try
            {
                // The window runs from one month ago to tomorrow, so sessions stamped later today
                // are included.
                var sessions = await DataManager.SearchChargingSessions(DateTime.Now.AddMonths(-1), DateTime.Now.AddDays(1));
                // The JSON round trip converts the search results to ChargingSession by matching
                // names; sorting by Id descending is what orders them. On failure the previous
                // list stays.
                LastChargingSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(sessions))
                    ?.OrderByDescending(s => s.Id).ToList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion
    }
}
