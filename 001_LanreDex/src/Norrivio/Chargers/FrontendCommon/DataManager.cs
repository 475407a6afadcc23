using LanreDex.Models;
using Newtonsoft.Json;
using Norrivio.Chargers.BackendCommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Norrivio.Chargers.FrontendCommon
{
    /// <summary>
    /// A port with the limits a session on it may have now: power in W, time in s, energy in kWh.
    /// </summary>
    [DataContract]
    public class PortLimitsData : PortData
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public double? MaxAvailableEnergy { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public long? MaxAvailableTime { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public double? MaxKwhSessionLimit { get; set; }
    }

    /// <summary>
    /// Client of the charging backend's REST API. The session is a cookie kept in Cookies; a
    /// non-success status throws RestException with the server's message.
    /// Long polling: the marker "first" (or null) answers at once, "next" stands for the marker
    /// the last answer of the same call returned, and any other marker waits for a change.
    /// </summary>
    public class DataManager
    {
        private readonly HttpClient client;
        private readonly ConcurrentDictionary<string, string> markers = new ConcurrentDictionary<string, string>();
        private CancellationTokenSource signedIn = new CancellationTokenSource();

        public DataManager(string baseUrl, CookieContainer cookies = null)
        {
            Cookies = cookies ?? new CookieContainer();
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, UseCookies = true })
            {
                BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(90)
            };
        }

        public CookieContainer Cookies { get; }

        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Whether the last request reached the server.
        /// </summary>
        public bool IsConnected { get; private set; }

        public LanguageEnum CurrentLanguage { get; set; } = LanguageEnum.en;

        /// <summary>
        /// The marker of the last GetAllStationsLongPolling answer, for the next call.
        /// </summary>
        public string StationsMarker => Marker("stations");

        public string Marker(string call) => markers.TryGetValue(call, out var marker) ? marker : "first";

        #region Transport

        private static string Query(params (string name, object value)[] items)
        {
            var parts = items.Where(i => i.value != null).Select(i => i.name + "=" + Uri.EscapeDataString(
                i.value is DateTime d ? Epoch(d).ToString() : Convert.ToString(i.value, System.Globalization.CultureInfo.InvariantCulture)));
            return parts.Any() ? "?" + string.Join("&", parts) : "";
        }

        private static long Epoch(DateTime d) => d.Year < 1971 ? 0 : d.Year > 9000 ? 253402300799 : d.ToEpochtime();

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null, CancellationToken token = default)
        {
            var request = new HttpRequestMessage(method, path.TrimStart('/'));
            request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(CurrentLanguage.ToString()));
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response;
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(token, signedIn.Token);
            try
            {
                response = await client.SendAsync(request, cancel.Token);
            }
            catch (Exception) when (!cancel.IsCancellationRequested)
            {
                IsConnected = false;
                throw;
            }
            IsConnected = true;
            if (response.IsSuccessStatusCode)
            {
                return response;
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                IsLoggedIn = false;
            }
            RestApiErrorMessage error = default;
            try
            {
                error = JsonConvert.DeserializeObject<RestApiErrorMessage>(await response.Content.ReadAsStringAsync());
            }
            catch (JsonException)
            {
            }
            throw new RestException(response.StatusCode, error.Error != null ? error : new RestApiErrorMessage(response.ReasonPhrase ?? response.StatusCode.ToString()));
        }

        private async Task<T> Call<T>(HttpMethod method, string path, object body = null, CancellationToken token = default)
        {
            var response = await Send(method, path, body, token);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        private Task<T> Get<T>(string path) => Call<T>(HttpMethod.Get, path);

        private async Task<T> Poll<T>(string call, string path, string marker, CancellationToken token = default)
        {
            if (marker == "next")
            {
                marker = Marker(call);
            }
            var response = await Send(HttpMethod.Get, path + (path.Contains("?") ? "&" : "?") + "marker=" + Uri.EscapeDataString(marker ?? "first"), null, token);
            if (response.Headers.TryGetValues("X-Marker", out var values))
            {
                markers[call] = values.First();
            }
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        #endregion

        #region Sign-in and customer

        public async Task<bool> Ping()
        {
            try
            {
                await Send(HttpMethod.Get, "api/ping");
                return true;
            }
            catch (Exception)
            {
                return IsConnected;
            }
        }

        /// <summary>
        /// Signs in by e-mail or phone; false on wrong credentials.
        /// </summary>
        public async Task<bool> LogIn(string login, string password, string installationId = null, string deviceToken = null)
        {
            try
            {
                await Send(HttpMethod.Post, "api/login", new { Login = login, Password = password, InstallationId = installationId, DeviceToken = deviceToken });
            }
            catch (RestException ex) when ((int)ex.StatusCode < 500)
            {
                return false;
            }
            return IsLoggedIn = true;
        }

        public async Task LogOut()
        {
            await Send(HttpMethod.Post, "api/logout");
            IsLoggedIn = false;
            // A request still waiting (a long poll) ends with the session, so its late answer cannot sign the next one out.
            signedIn.Cancel();
            signedIn = new CancellationTokenSource();
        }

        public Task RestorePassword(string email, string language) =>
            Send(HttpMethod.Post, "api/password/restore", new { Email = email, Language = language });

        /// <summary>
        /// Signs up and signs in; returns the HTTP status and sets data.Id on success.
        /// </summary>
        public async Task<int> AddCustomerData(CustomerData data, string deviceToken)
        {
            try
            {
                var created = await Call<CustomerData>(HttpMethod.Post, "api/customers" + Query(("deviceToken", deviceToken)), data);
                data.Id = created.Id;
                IsLoggedIn = true;
                return 200;
            }
            catch (RestException ex)
            {
                return (int)ex.StatusCode;
            }
        }

        public Task<CustomerData> GetCustomerData() => Get<CustomerData>("api/customer");

        public Task<CustomerData> GetCustomerDataLongPolling(long customerId, string marker = "first") =>
            Poll<CustomerData>("customer/" + customerId, "api/customers/" + customerId, marker);

        /// <summary>
        /// Saves the fields that are set; with passwordChange the Password replaces OldPassword.
        /// </summary>
        public Task<bool> ChangeCustomerData(CustomerData data, bool passwordChange = false) =>
            Call<bool>(HttpMethod.Put, "api/customer" + Query(("password", passwordChange ? "true" : null)), data);

        public async Task<bool> RemoveCustomer(CustomerData data)
        {
            var removed = await Call<bool>(HttpMethod.Delete, "api/customer");
            IsLoggedIn = false;
            return removed;
        }

        public Task<bool> SendFeedbackMessage(string email, string name, string message) =>
            Call<bool>(HttpMethod.Post, "api/feedback", new { Email = email, Name = name, Message = message });

        #endregion

        #region Cars, RFIDs, favourites, notifications

        /// <summary>
        /// The car list (brands with models and capacities) as JSON.
        /// </summary>
        public async Task<string> GetCars(bool withPictures)
        {
            var response = await Send(HttpMethod.Get, "api/cars" + Query(("pictures", withPictures)));
            return await response.Content.ReadAsStringAsync();
        }

        public Task<List<CarBaseInfo.CarBrand>> GetBrands() => Get<List<CarBaseInfo.CarBrand>>("api/cars/brands");

        public Task<long> AddCarData(CarData car) => Call<long>(HttpMethod.Post, "api/customer/cars", car);

        public Task<bool> ChangeCarData(CarData car) => Call<bool>(HttpMethod.Put, "api/customer/cars/" + car.Id, car);

        public Task<bool> RemoveCarData(CarData car) => Call<bool>(HttpMethod.Delete, "api/customer/cars/" + car.Id);

        public Task<bool> CreateRFID(RFIDData rfid) => Call<bool>(HttpMethod.Post, "api/customer/rfids", rfid);

        public Task<bool> UpdateRFID(RFIDData rfid) => Call<bool>(HttpMethod.Put, "api/customer/rfids/" + rfid.Id, rfid);

        /// <summary>
        /// A soft delete keeps the card with Deleted set, so it can be restored by UpdateRFID.
        /// </summary>
        public Task<bool> DeleteRFID(long rfidId, long customerId, bool softDelete = true) =>
            Call<bool>(HttpMethod.Delete, "api/customer/rfids/" + rfidId + Query(("customerId", customerId), ("soft", softDelete)));

        public Task<bool> SetRFIDBlockStatus(RFIDData rfid) =>
            Call<bool>(HttpMethod.Put, "api/customer/rfids/" + rfid.Id + "/blocked", new { Blocked = rfid.Blocked == true });

        /// <summary>
        /// Waits for a card (or a car's PnC id) at the port's reader; returns the body, a JSON string.
        /// </summary>
        public async Task<string> ReadRFID(string portId, string readerType)
        {
            var response = await Send(HttpMethod.Get, "api/ports/" + Uri.EscapeDataString(portId) + "/rfid" + Query(("type", readerType)));
            return await response.Content.ReadAsStringAsync();
        }

        public Task<bool> CreateFavoriteData(FavoriteData favorite) => Call<bool>(HttpMethod.Post, "api/customer/favorites", favorite);

        public Task<bool> RemoveFavoriteData(string groupName, long valueId) =>
            Call<bool>(HttpMethod.Delete, "api/customer/favorites/" + Uri.EscapeDataString(groupName) + "/" + valueId);

        public Task<List<Notifications>> GetNotifications(long? customerId, DateTime from, DateTime to, int take, string order = "desc") =>
            Get<List<Notifications>>("api/notifications" + Query(("customerId", customerId), ("from", from), ("to", to), ("take", take), ("order", order)));

        /// <summary>
        /// Removes one notification, or all of them for id 0.
        /// </summary>
        public Task<bool> RemoveNotifications(long id) => Call<bool>(HttpMethod.Delete, "api/notifications/" + id);

        #endregion

        #region Stations, ports, tariffs

        public Task<StationData> GetStation(long stationId) => Get<StationData>("api/stations/" + stationId);

        public Task<List<StationData>> GetAllStationsLongPolling(string marker, CancellationToken? token, bool withPorts = true, bool withTariffs = true) =>
            Poll<List<StationData>>("stations", "api/stations" + Query(("ports", withPorts), ("tariffs", withTariffs)), marker, token ?? CancellationToken.None);

        /// <summary>
        /// With longPolling false the answer comes at once whatever the marker.
        /// </summary>
        public Task<PortData> GetPort(long portId, string marker, bool? longPolling = null) =>
            Poll<PortData>("port/" + portId, "api/ports/" + portId + Query(("wait", longPolling)), longPolling == false ? "first" : marker);

        public Task<PortLimitsData> GetPortById(long portId) => Get<PortLimitsData>("api/ports/" + portId + "/limits");

        /// <summary>
        /// The price rules of each tariff, by tariff Id.
        /// </summary>
        public Task<Dictionary<long, PriceRulesetOverview>> GetRuleset(List<TariffData> tariffs) =>
            Call<Dictionary<long, PriceRulesetOverview>>(HttpMethod.Post, "api/rulesets", tariffs.Where(t => t != null).Select(t => t.Id).Distinct().ToList());

        /// <summary>
        /// The cost of a reservation (seconds), a charge by time (seconds) or by energy (kWh).
        /// </summary>
        public Task<double> GetPaymentAmountEstimation(long stationPortId, long? plannedChargingTimeAsSeconds, long? plannedKwAsInt, double? plannedKwAsDouble, PaymentServiceEnum paymentServiceName) =>
            Get<double>("api/estimate" + Query(("portId", stationPortId), ("reservationTime", plannedChargingTimeAsSeconds),
                ("chargeTime", plannedKwAsInt), ("energy", plannedKwAsDouble), ("paymentService", paymentServiceName)));

        public Task<double> ConvertCurrency(string fromCurrency, string toCurrency, double amount, bool round = false) =>
            Get<double>("api/currency/convert" + Query(("from", fromCurrency), ("to", toCurrency), ("amount", amount), ("round", round)));

        #endregion

        #region Charging sessions and payments

        /// <summary>
        /// Starts a reservation (reservationTime) or a charge limited by chargeTime or maxKwh.
        /// A payment service other than the account leaves it waiting for payment at PaymentString.
        /// </summary>
        public Task<StartChargingSessionData> StartChargingSession(long stationPortId, FrontEndEnum frontEnd, string frontEndInfo, string redirectUrl,
            long customerId, long? carId, long? reservationTime, long? chargeTime, int? maxKwh, PaymentServiceEnum paymentService, string deviceToken, string paymentToken = null) =>
            Call<StartChargingSessionData>(HttpMethod.Post, "api/sessions", new
            {
                PortId = stationPortId, FrontEnd = frontEnd.ToString(), FrontEndInfo = frontEndInfo, RedirectUrl = redirectUrl, CustomerId = customerId, CarId = carId,
                ReservationTime = reservationTime, ChargeTime = chargeTime, MaxEnergy = maxKwh, PaymentService = paymentService.ToString(), DeviceToken = deviceToken, PaymentToken = paymentToken
            });

        public Task<ChargingSessionData> GetChargingSession(long sessionId) => Get<ChargingSessionData>("api/sessions/" + sessionId);

        public Task<List<ChargingSessionData>> GetActiveChargingSessions(long customerId) =>
            Get<List<ChargingSessionData>>("api/sessions/active" + Query(("customerId", customerId)));

        public Task<List<ChargingSessionData>> GetCurrentChargingSessions(bool withDetails = true) =>
            Get<List<ChargingSessionData>>("api/sessions/active" + Query(("details", withDetails)));

        public Task<List<ChargingSessionData>> GetAllChargingSessions(DateTime from, DateTime to) =>
            SearchChargingSessions(from, to, recordsLimit: 100000);

        /// <summary>
        /// Sessions by start date, ordered by Id; recordsLimit/take is the page size and
        /// lastId/skip the Id after which the page starts.
        /// </summary>
        public Task<List<ChargingSessionData>> SearchChargingSessions(DateTime? dateFrom, DateTime? dateTo, long? customerId = null, long? stationId = null, long? portId = null,
            int? recordsLimit = null, long? lastId = null, int? take = null, long? skip = null) =>
            Get<List<ChargingSessionData>>("api/sessions" + Query(("from", dateFrom), ("to", dateTo), ("customerId", customerId), ("stationId", stationId), ("portId", portId),
                ("limit", recordsLimit ?? take), ("lastId", lastId ?? skip)));

        public Task<bool> StopChargingSession(long sessionId) => Call<bool>(HttpMethod.Post, "api/sessions/" + sessionId + "/stop");

        public Task<bool> StopReservation(long sessionId) => Call<bool>(HttpMethod.Post, "api/sessions/" + sessionId + "/stop-reservation");

        /// <summary>
        /// Tops up an account (accountType "Main" or "Bonus") through a payment page.
        /// </summary>
        public Task<AddFundData> AddFunds(long customerId, double amount, string redirectUrl, string paymentService, string accountType) =>
            Call<AddFundData>(HttpMethod.Post, "api/funds", new { CustomerId = customerId, Amount = amount, RedirectUrl = redirectUrl, PaymentService = paymentService, AccountType = accountType });

        public Task<List<PaymentData>> SearchPayments(long? customerId = null, DateTime? createdDateFrom = null, DateTime? createdDateTo = null, long? skip = null) =>
            Get<List<PaymentData>>("api/payments" + Query(("customerId", customerId), ("from", createdDateFrom), ("to", createdDateTo), ("lastId", skip)));

        #endregion
    }
}
