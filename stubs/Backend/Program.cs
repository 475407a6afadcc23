// Stand-in for the charging backend (a server that commands chargers): one route per DataManager
// call under /api, the three routes of the charger OCPPManager drives (/start, /stop, /get_values),
// a payment page that never takes money, and test-only routes under /test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Backend
{
    /// <summary>
    /// Options: --urls (default http://127.0.0.1:5080), --seed (a seed.json), --poll (seconds a
    /// long poll waits, default 25), --rfidwait (seconds ReadRFID waits for a card, default 60).
    /// </summary>
    public static class BackendServer
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var config = builder.Configuration;
            var store = new Store(config["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var app = builder.Build();
            new Routes(app, store, TimeSpan.FromSeconds(double.Parse(config["poll"] ?? "25", CultureInfo.InvariantCulture)),
                TimeSpan.FromSeconds(double.Parse(config["rfidwait"] ?? "60", CultureInfo.InvariantCulture))).Map();
            return app;
        }
    }

    class Raw
    {
        public string Json, Marker, ContentType = "application/json";
    }

    class Routes
    {
        readonly WebApplication app;
        readonly Store store;
        readonly TimeSpan poll, rfidWait;

        public Routes(WebApplication app, Store store, TimeSpan poll, TimeSpan rfidWait)
        {
            this.app = app;
            this.store = store;
            this.poll = poll;
            this.rfidWait = rfidWait;
        }

        #region Helpers

        static IResult Text(string text, string type, int status = 200) => Results.Text(text, type, Encoding.UTF8, status);

        void MapAsync(string verb, string pattern, Func<HttpContext, JToken, Task<Raw>> handler)
        {
            app.MapMethods(pattern, new[] { verb }, async (HttpContext c) =>
            {
                try
                {
                    string text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                    var raw = await handler(c, string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text));
                    if (raw.Marker != null)
                    {
                        c.Response.Headers["X-Marker"] = raw.Marker;
                    }
                    return Text(raw.Json, raw.ContentType);
                }
                catch (ApiError e)
                {
                    return Text(JsonConvert.SerializeObject(new RestApiErrorMessage(e.Message)), "application/json", e.Status);
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException)
                {
                    return Text(JsonConvert.SerializeObject(new RestApiErrorMessage("Bad request: " + e.Message)), "application/json", 400);
                }
            });
        }

        /// <summary>
        /// A handler run under the store's lock after bringing sessions up to now.
        /// </summary>
        void Map(string verb, string pattern, Func<HttpContext, JToken, object> handler) =>
            MapAsync(verb, pattern, (c, body) =>
            {
                lock (store.Lock)
                {
                    store.Tick();
                    var result = handler(c, body);
                    return Task.FromResult(result as Raw ?? new Raw { Json = JsonConvert.SerializeObject(result) });
                }
            });

        static long Id(HttpContext c, string key = "id") =>
            long.TryParse(c.Request.RouteValues[key]?.ToString(), out var id) ? id : throw new ApiError(400, "Bad " + key);

        static string Q(HttpContext c, string key) => c.Request.Query.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v[0]) ? v[0] : null;

        static long? QL(HttpContext c, string key) => Q(c, key) == null ? (long?)null : long.Parse(Q(c, key), CultureInfo.InvariantCulture);

        static double? QD(HttpContext c, string key) => Q(c, key) == null ? (double?)null : double.Parse(Q(c, key), CultureInfo.InvariantCulture);

        static bool? QB(HttpContext c, string key) => Q(c, key) == null ? (bool?)null : bool.Parse(Q(c, key));

        static T Body<T>(JToken body) => body == null ? throw new ApiError(400, "A body is required") : body.ToObject<T>();

        static string BaseUrl(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

        long? Who(HttpContext c) => c.Request.Cookies.TryGetValue("session", out var token) && store.Tokens.TryGetValue(token, out var id) ? id : (long?)null;

        CustomerData Me(HttpContext c) => Who(c) is long id && store.Customers.TryGetValue(id, out var me) ? me : throw new ApiError(401, "Not signed in");

        void SignIn(HttpContext c, long customerId)
        {
            var token = Guid.NewGuid().ToString("N");
            store.Tokens[token] = customerId;
            c.Response.Cookies.Append("session", token, new CookieOptions { HttpOnly = true, Path = "/" });
        }

        static long? Digits(string text)
        {
            var digits = new string((text ?? "").Where(char.IsDigit).ToArray());
            return digits.Length == 0 ? (long?)null : long.Parse(digits);
        }

        CustomerData FindLogin(string login) => store.Customers.Values.FirstOrDefault(x => x.AccessRights != "Guest" &&
            (login.Contains('@') ? string.Equals(x.Email, login.Trim(), StringComparison.OrdinalIgnoreCase) : x.Phone != null && x.Phone == Digits(login)));

        ChargingSessionData MySession(HttpContext c) =>
            store.Sessions.TryGetValue(Id(c), out var s) && (s.CustomerId == null || s.CustomerId == Who(c)) ? s : throw new ApiError(404, "No such charging session");

        PaymentData NewPayment(CustomerData me, JToken body)
        {
            double amount = (double?)body["Amount"] ?? 0;
            string service = (string)body["PaymentService"];
            var account = store.AccountOf(me.Id, (string)body["AccountType"] ?? "Main") ?? throw new ApiError(404, "No such account");
            if (amount < 0.01)
            {
                throw new ApiError(400, "The amount must be positive");
            }
            if (service == null || Store.IsAccount(service))
            {
                throw new ApiError(400, "Choose a payment service");
            }
            var payment = new PaymentData
            {
                Id = store.NewId(), CustomerId = me.Id, AmountPay = Math.Round(amount, 2), Currency = account.Currency, CreationDateEpochtime = store.Now,
                PaymentType = PaymentTypeEnum.AddFunds.ToString(), PaymentService = service, ToAccount = account.Id,
                Status = PaymentStatusEnum.Wait.ToString(), Customer = null
            };
            store.Payments[payment.Id] = payment;
            return payment;
        }

        /// <summary>
        /// Copies the fields that are set; Id, accounts and lists stay the server's.
        /// </summary>
        void Apply(CustomerData me, CustomerData data)
        {
            if (data.Email != null && store.Customers.Values.Any(x => x.Id != me.Id && string.Equals(x.Email, data.Email, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ApiError(409, "This e-mail is already registered");
            }
            if (data.Phone != null && store.Customers.Values.Any(x => x.Id != me.Id && x.Phone == data.Phone))
            {
                throw new ApiError(409, "This phone is already registered");
            }
            me.Email = data.Email ?? me.Email;
            me.Phone = data.Phone ?? me.Phone;
            me.FirstName = data.FirstName ?? me.FirstName;
            me.LastName = data.LastName ?? me.LastName;
            me.Sex = data.Sex ?? me.Sex;
            me.BirthDate = data.BirthDate ?? me.BirthDate;
            me.Country = data.Country ?? me.Country;
            me.Town = data.Town ?? me.Town;
            me.Address = data.Address ?? me.Address;
            me.PostIndex = data.PostIndex ?? me.PostIndex;
            me.Language = data.Language ?? me.Language;
            me.DefaultCurrency = data.DefaultCurrency ?? me.DefaultCurrency;
            me.CustomerType = data.CustomerType ?? me.CustomerType;
            me.OrganizationName = data.OrganizationName ?? me.OrganizationName;
            me.Settings = data.Settings ?? me.Settings;
            me.NotificationDeliveries = data.NotificationDeliveries ?? me.NotificationDeliveries;
            me.NotificationTypes = data.NotificationTypes ?? me.NotificationTypes;
            me.DefaultCarId = data.DefaultCarId ?? me.DefaultCarId;
            store.Touch("customer/" + me.Id);
        }

        static void ResetLists(CustomerData customer)
        {
            customer.Cars = customer.Cars ?? new List<CarData>();
            customer.RFIDs = customer.RFIDs ?? new List<RFIDData>();
            customer.Favorites = customer.Favorites ?? new List<FavoriteData>();
            customer.Accounts = customer.Accounts ?? new List<AccountData>();
        }

        CarData MyCar(HttpContext c) => Me(c).Cars.FirstOrDefault(x => x.Id == Id(c)) ?? throw new ApiError(404, "No such car");

        RFIDData MyCard(HttpContext c) => Me(c).RFIDs.FirstOrDefault(x => x.Id == Id(c)) ?? throw new ApiError(404, "No such card");

        void CheckCardValue(string value, long exceptId)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ApiError(400, "The card id is empty");
            }
            if (store.Customers.Values.SelectMany(x => x.RFIDs ?? new List<RFIDData>()).Any(r => r.Id != exceptId && r.Deleted != true && r.Value == value))
            {
                throw new ApiError(409, "This card is already registered");
            }
        }

        #endregion

        public void Map()
        {
            Map("GET", "/api/ping", (c, b) => "pong");

            #region Sign-in and customer

            Map("POST", "/api/login", (c, b) =>
            {
                var customer = FindLogin((string)b?["Login"] ?? "");
                if (customer == null || store.Passwords[customer.Id] != (string)b["Password"])
                {
                    throw new ApiError(401, "Invalid login or password");
                }
                SignIn(c, customer.Id);
                return true;
            });
            Map("POST", "/api/logout", (c, b) =>
            {
                if (c.Request.Cookies.TryGetValue("session", out var token))
                {
                    store.Tokens.Remove(token);
                }
                c.Response.Cookies.Delete("session");
                return true;
            });
            Map("POST", "/api/password/restore", (c, b) =>
            {
                string email = (string)b?["Email"] ?? "";
                var customer = email.Contains('@') ? FindLogin(email) : null;
                if (customer == null)
                {
                    throw new ApiError(404, "No customer has this e-mail");
                }
                var password = Guid.NewGuid().ToString("N").Substring(0, 8);
                store.Passwords[customer.Id] = password;
                store.Mail.Add(new { To = customer.Email, Subject = "Password recovery", Text = "Your new password: " + password, Password = password });
                return true;
            });
            Map("POST", "/api/customers", (c, b) =>
            {
                var data = Body<CustomerData>(b);
                if (string.IsNullOrWhiteSpace(data.Email) || !data.Email.Contains('@'))
                {
                    throw new ApiError(400, "An e-mail is required");
                }
                if (string.IsNullOrEmpty(data.Password) || data.Password.Length < 5)
                {
                    throw new ApiError(400, "The password is too short");
                }
                var customer = new CustomerData
                {
                    Id = store.NewId(), AccessRights = AccessRightEnum.User.ToString(), CustomerType = CustomerTypeEnum.Private.ToString(),
                    DefaultCurrency = "UAH", Language = "en", NotificationDeliveries = "MA,EM", NotificationTypes = "AF,CS,CD,RO"
                };
                Apply(customer, data);
                ResetLists(customer);
                customer.Accounts.Add(new AccountData { Id = store.NewId(), CustomerId = customer.Id, AccountType = "Main", TotalAmount = 0, AvailableAmount = 0, HoldedAmount = 0, Currency = customer.DefaultCurrency });
                customer.Accounts.Add(new AccountData { Id = store.NewId(), CustomerId = customer.Id, AccountType = "Bonus", TotalAmount = 0, AvailableAmount = 0, HoldedAmount = 0, Currency = customer.DefaultCurrency });
                store.Customers[customer.Id] = customer;
                store.Passwords[customer.Id] = data.Password;
                SignIn(c, customer.Id);
                return customer;
            });
            Map("GET", "/api/customer", (c, b) => Me(c));
            MapAsync("GET", "/api/customers/{id:long}", async (c, b) =>
            {
                long id = Id(c);
                lock (store.Lock)
                {
                    if (Me(c).Id != id)
                    {
                        throw new ApiError(403, "This is another customer");
                    }
                }
                var answer = await store.Wait("customer/" + id, Q(c, "marker"), poll, () => Me(c), null, c.RequestAborted);
                return new Raw { Json = answer.Json, Marker = answer.Marker };
            });
            Map("PUT", "/api/customer", (c, b) =>
            {
                var me = Me(c);
                var data = Body<CustomerData>(b);
                if (QB(c, "password") == true)
                {
                    if (store.Passwords[me.Id] != data.OldPassword)
                    {
                        throw new ApiError(403, "The current password is wrong");
                    }
                    if (string.IsNullOrEmpty(data.Password) || data.Password.Length < 5)
                    {
                        throw new ApiError(400, "The password is too short");
                    }
                    store.Passwords[me.Id] = data.Password;
                }
                if (data.DefaultCarId > 0 && !me.Cars.Any(x => x.Id == data.DefaultCarId))
                {
                    data.DefaultCarId = null;
                }
                Apply(me, data);
                return true;
            });
            Map("DELETE", "/api/customer", (c, b) =>
            {
                var me = Me(c);
                if (store.Sessions.Values.Any(s => s.CustomerId == me.Id && store.IsActive(s)))
                {
                    throw new ApiError(409, "Finish the active charging sessions first");
                }
                store.Customers.Remove(me.Id);
                store.Passwords.Remove(me.Id);
                foreach (var token in store.Tokens.Where(t => t.Value == me.Id).Select(t => t.Key).ToList())
                {
                    store.Tokens.Remove(token);
                }
                c.Response.Cookies.Delete("session");
                return true;
            });
            Map("POST", "/api/feedback", (c, b) =>
            {
                string message = (string)b?["Message"];
                if (string.IsNullOrWhiteSpace(message))
                {
                    throw new ApiError(400, "The message is empty");
                }
                store.Feedback.Add(new { Email = (string)b["Email"], Name = (string)b["Name"], Message = message, CustomerId = Who(c), Date = store.Now });
                return true;
            });

            #endregion

            #region Cars, RFIDs, favourites, notifications

            Map("GET", "/api/cars", (c, b) => new Raw { Json = JsonConvert.SerializeObject(QB(c, "pictures") == true ? store.Cars
                : store.Cars.Select(x => new CarBaseInfo { Name = x.Name, Models = x.Models })) });
            Map("GET", "/api/cars/brands", (c, b) => store.Cars.Select(x => new CarBaseInfo.CarBrand { Brand = x.Name, Models = x.Models }));
            Map("POST", "/api/customer/cars", (c, b) =>
            {
                var me = Me(c);
                var car = Body<CarData>(b);
                if (string.IsNullOrWhiteSpace(car.Brand) || string.IsNullOrWhiteSpace(car.Model))
                {
                    throw new ApiError(400, "Choose the make and the model");
                }
                car.Id = store.NewId();
                car.CustomerId = me.Id;
                me.Cars.Add(car);
                store.Touch("customer/" + me.Id);
                return car.Id;
            });
            Map("PUT", "/api/customer/cars/{id:long}", (c, b) =>
            {
                var car = MyCar(c);
                var data = Body<CarData>(b);
                car.Brand = data.Brand ?? car.Brand;
                car.Model = data.Model ?? car.Model;
                car.RegNumber = data.RegNumber ?? car.RegNumber;
                car.BatteryCapacity = data.BatteryCapacity ?? car.BatteryCapacity;
                store.Touch("customer/" + car.CustomerId);
                return true;
            });
            Map("DELETE", "/api/customer/cars/{id:long}", (c, b) =>
            {
                var me = Me(c);
                me.Cars.Remove(MyCar(c));
                if (me.DefaultCarId == Id(c))
                {
                    me.DefaultCarId = me.Cars.FirstOrDefault()?.Id;
                }
                store.Touch("customer/" + me.Id);
                return true;
            });
            Map("POST", "/api/customer/rfids", (c, b) =>
            {
                var me = Me(c);
                var card = Body<RFIDData>(b);
                CheckCardValue(card.Value, 0);
                card.Id = store.NewId();
                card.CustomerId = me.Id;
                card.Type = card.Type ?? RfidType.RFID.ToString();
                card.Deleted = false;
                card.Blocked = card.Blocked ?? false;
                card.CreationDateEpochtime = store.Now;
                me.RFIDs.Add(card);
                store.Touch("customer/" + me.Id);
                return true;
            });
            Map("PUT", "/api/customer/rfids/{id:long}", (c, b) =>
            {
                var card = MyCard(c);
                var data = Body<RFIDData>(b);
                if (data.Value != null && data.Value != card.Value || card.Deleted == true && data.Deleted == false)
                {
                    CheckCardValue(data.Value ?? card.Value, card.Id);
                }
                card.Value = data.Value ?? card.Value;
                card.Comments = data.Comments ?? card.Comments;
                card.Type = data.Type ?? card.Type;
                card.Deleted = data.Deleted ?? card.Deleted;
                card.Blocked = data.Blocked ?? card.Blocked;
                store.Touch("customer/" + card.CustomerId);
                return true;
            });
            Map("DELETE", "/api/customer/rfids/{id:long}", (c, b) =>
            {
                var card = MyCard(c);
                if (QB(c, "soft") == false)
                {
                    Me(c).RFIDs.Remove(card);
                }
                card.Deleted = true;
                store.Touch("customer/" + card.CustomerId);
                return true;
            });
            Map("PUT", "/api/customer/rfids/{id:long}/blocked", (c, b) =>
            {
                var card = MyCard(c);
                card.Blocked = (bool?)b?["Blocked"] ?? false;
                store.Touch("customer/" + card.CustomerId);
                return true;
            });
            MapAsync("GET", "/api/ports/{id:long}/rfid", async (c, b) =>
            {
                long id = Id(c);
                lock (store.Lock)
                {
                    Me(c);
                    store.Port(id);
                }
                var answer = await store.Wait("rfid/" + id, null, rfidWait, () => throw new ApiError(408, "No card was presented at the charger"),
                    () => store.CardsAtPorts.TryGetValue(id, out var value) ? value : null, c.RequestAborted);
                return new Raw { Json = answer.Json };
            });
            Map("POST", "/api/customer/favorites", (c, b) =>
            {
                var me = Me(c);
                var favorite = Body<FavoriteData>(b);
                favorite.CustomerId = me.Id;
                favorite.GroupName = favorite.GroupName ?? "station";
                if (favorite.ValueId == null)
                {
                    throw new ApiError(400, "Nothing to add");
                }
                if (!me.Favorites.Any(f => f.GroupName == favorite.GroupName && f.ValueId == favorite.ValueId))
                {
                    me.Favorites.Add(favorite);
                }
                store.Touch("customer/" + me.Id);
                return true;
            });
            Map("DELETE", "/api/customer/favorites/{group}/{id:long}", (c, b) =>
            {
                var me = Me(c);
                me.Favorites.RemoveAll(f => f.GroupName == (string)c.Request.RouteValues["group"] && f.ValueId == Id(c));
                store.Touch("customer/" + me.Id);
                return true;
            });
            Map("GET", "/api/notifications", (c, b) =>
            {
                var me = Me(c);
                long from = QL(c, "from") ?? 0, to = QL(c, "to") ?? long.MaxValue;
                var notes = store.Notes.Where(n => n.CustomerId == me.Id && n.Note.Deleted != true && n.Note.SentDateEpochtime >= from && n.Note.SentDateEpochtime <= to)
                    .Select(n => n.Note).OrderBy(n => n.SentDateEpochtime).ThenBy(n => n.Id);
                return (Q(c, "order") == "asc" ? notes : notes.Reverse()).Take((int)(QL(c, "take") ?? 50)).ToList();
            });
            Map("DELETE", "/api/notifications/{id:long}", (c, b) =>
            {
                var me = Me(c);
                foreach (var note in store.Notes.Where(n => n.CustomerId == me.Id && (Id(c) == 0 || n.Note.Id == Id(c))))
                {
                    note.Note.Deleted = true;
                }
                return true;
            });

            #endregion

            #region Stations, ports, tariffs

            MapAsync("GET", "/api/stations", async (c, b) =>
            {
                bool ports = QB(c, "ports") ?? true, tariffs = QB(c, "tariffs") ?? true;
                var answer = await store.Wait("stations", Q(c, "marker"), poll,
                    () => store.Stations.Where(s => s.Deleted != true && s.Hidden != true).Select(s => store.StationView(s, ports, tariffs)).ToList(), null, c.RequestAborted);
                return new Raw { Json = answer.Json, Marker = answer.Marker };
            });
            Map("GET", "/api/stations/{id:long}", (c, b) => store.Stations.FirstOrDefault(s => s.Id == Id(c) && s.Deleted != true) ?? throw new ApiError(404, "No such station"));
            MapAsync("GET", "/api/ports/{id:long}", async (c, b) =>
            {
                long id = Id(c);
                lock (store.Lock)
                {
                    store.Port(id);
                }
                var answer = await store.Wait("port/" + id, QB(c, "wait") == false ? "first" : Q(c, "marker"), poll, () => store.Port(id), null, c.RequestAborted);
                return new Raw { Json = answer.Json, Marker = answer.Marker };
            });
            Map("GET", "/api/ports/{id:long}/limits", (c, b) =>
            {
                var port = store.Port(Id(c));
                var tariff = port.Tariff;
                double kw = port.MaxPower ?? 22, kwh = ChargingCommon.MaxEnergyConsumed;
                long seconds = ChargingCommon.MaxChargeTime;
                var balance = Who(c) is long who ? store.AccountOf(who, "Main")?.AvailableAmount : null;
                if (tariff?.PaymentReqired == true && tariff.Price > 0 && balance != null)
                {
                    if (tariff.PriceType == PriceTypeEnum.PerHour.ToString() || tariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                    {
                        seconds = Math.Min(seconds, (long)(Math.Max(0, (double)balance) / (double)tariff.Price * (tariff.PriceType == PriceTypeEnum.PerHour.ToString() ? 3600 : 60)));
                        kwh = Math.Min(kwh, kw * seconds / 3600);
                    }
                    else
                    {
                        kwh = Math.Min(kwh, Math.Max(0, (double)balance) / (double)tariff.Price);
                        seconds = Math.Min(seconds, (long)(kwh / kw * 3600));
                    }
                }
                var limits = JObject.FromObject(port);
                limits["MaxAvailableEnergy"] = kw * 1000;
                limits["MaxAvailableTime"] = seconds;
                limits["MaxKwhSessionLimit"] = Math.Round(kwh, 1);
                return new Raw { Json = limits.ToString(Formatting.None) };
            });
            Map("POST", "/api/rulesets", (c, b) => Body<List<long>>(b).Distinct().ToDictionary(id => id, id => store.Overview(store.Tariff(id))));
            Map("GET", "/api/estimate", (c, b) =>
                store.Estimate(store.Port(QL(c, "portId") ?? 0), Q(c, "paymentService"), QL(c, "reservationTime"), QL(c, "chargeTime"), QD(c, "energy")));
            Map("GET", "/api/currency/convert", (c, b) =>
            {
                string from = Q(c, "from") ?? "UAH", to = Q(c, "to") ?? "UAH";
                if (!store.Rates.ContainsKey(from) || !store.Rates.ContainsKey(to))
                {
                    throw new ApiError(400, "Unknown currency");
                }
                return Math.Round((QD(c, "amount") ?? 0) * store.Rates[from] / store.Rates[to], 2);
            });

            #endregion

            #region Charging sessions and payments

            Map("POST", "/api/sessions", (c, b) =>
            {
                var port = store.Port((long?)b?["PortId"] ?? 0);
                if (!(Who(c) is long who))
                {
                    var guest = new CustomerData { Id = store.NewId(), AccessRights = "Guest", CustomerType = CustomerTypeEnum.Private.ToString(), DefaultCurrency = "UAH", Language = "en" };
                    ResetLists(guest);
                    store.Customers[guest.Id] = guest;
                    SignIn(c, guest.Id);
                    who = guest.Id;
                }
                string service = (string)b["PaymentService"] ?? PaymentServiceEnum.Account.ToString();
                var session = store.Start(who, port, (string)b["FrontEnd"], (long?)b["CarId"], (long?)b["ReservationTime"], (long?)b["ChargeTime"], (double?)b["MaxEnergy"], service);
                var payment = store.Payment(session);
                return new StartChargingSessionData
                {
                    ChargingSessionId = session.Id, PaymentService = service,
                    PaymentString = payment?.Status == PaymentStatusEnum.Wait.ToString() ? Store.PaymentString(payment, BaseUrl(c), (string)b["RedirectUrl"]) : null
                };
            });
            Map("GET", "/api/sessions/{id:long}", (c, b) => store.SessionView(MySession(c)));
            Map("GET", "/api/sessions/active", (c, b) =>
                store.Sessions.Values.Where(s => Who(c) != null && s.CustomerId == Who(c) && store.IsActive(s)).OrderBy(s => s.Id).Select(store.SessionView).ToList());
            Map("GET", "/api/sessions", (c, b) =>
            {
                var me = Me(c);
                long from = QL(c, "from") ?? 0, to = QL(c, "to") ?? long.MaxValue, lastId = QL(c, "lastId") ?? 0;
                long? station = QL(c, "stationId"), port = QL(c, "portId");
                return store.Sessions.Values.Where(s => s.CustomerId == me.Id && s.Id > lastId && (station == null || s.StationId == station) && (port == null || s.PortId == port)
                        && s.SessionStartDateEpochtime >= from && s.SessionStartDateEpochtime < to)
                    .OrderBy(s => s.Id).Take((int)(QL(c, "limit") ?? 1000)).Select(store.SessionView).ToList();
            });
            Map("POST", "/api/sessions/{id:long}/stop", (c, b) =>
            {
                store.Stop(MySession(c), false);
                return true;
            });
            Map("POST", "/api/sessions/{id:long}/stop-reservation", (c, b) =>
            {
                store.Stop(MySession(c), true);
                return true;
            });
            Map("POST", "/api/funds", (c, b) =>
            {
                var payment = NewPayment(Me(c), b ?? throw new ApiError(400, "A body is required"));
                return new AddFundData { PaymentString = Store.PaymentString(payment, BaseUrl(c), (string)b["RedirectUrl"]) };
            });
            Map("GET", "/api/payments", (c, b) =>
            {
                var me = Me(c);
                long from = QL(c, "from") ?? 0, to = QL(c, "to") ?? long.MaxValue, lastId = QL(c, "lastId") ?? 0;
                return store.Payments.Values.Where(p => p.CustomerId == me.Id && p.Id > lastId && p.CreationDateEpochtime >= from && p.CreationDateEpochtime < to)
                    .OrderBy(p => p.Id).Take(1000).ToList();
            });
            Map("GET", "/payment/{id:long}", (c, b) =>
            {
                var payment = store.Payments.TryGetValue(Id(c), out var p) ? p : throw new ApiError(404, "No such payment");
                return new Raw
                {
                    ContentType = "text/html",
                    Json = string.Format(CultureInfo.InvariantCulture, "<html><body><h1>Payment {0}</h1><p>{1:0.00} {2} by {3}: {4}.</p><p>This stand-in takes no money.</p></body></html>",
                        payment.Id, payment.AmountHold ?? payment.AmountPay, payment.Currency, payment.PaymentService, payment.Status)
                };
            });

            #endregion

            #region The charger (OCPPManager)

            Map("GET", "/start/{connectorId:int}", (c, b) =>
            {
                long connector = Id(c, "connectorId");
                var port = store.Stations.First(s => s.Id == store.ChargerStationId).Ports.FirstOrDefault(p => p.PortOrder == connector)
                    ?? throw new ApiError(404, "No such connector");
                if (store.ChargerSessionId is long running && store.IsActive(store.Sessions[running]))
                {
                    throw new ApiError(409, "A transaction is already running");
                }
                var session = store.Start(null, port, FrontEndEnum.TouchScreen.ToString(), null, null, null, null, null);
                store.ChargerSessionId = session.Id;
                return new { status = "Accepted", connectorId = connector, transactionId = session.Id };
            });
            Map("GET", "/stop", (c, b) =>
            {
                if (!(store.ChargerSessionId is long running) || !store.IsActive(store.Sessions[running]))
                {
                    return new { status = "Rejected" };
                }
                var session = store.Sessions[running];
                store.Stop(session, false);
                return new { status = "Accepted", transactionId = session.Id, energy = session.EnergyConsumed };
            });
            Map("GET", "/get_values", (c, b) =>
            {
                var session = store.ChargerSessionId is long id ? store.Sessions[id] : null;
                var port = session == null ? null : store.Ports[(long)session.PortId];
                return new
                {
                    connectorId = port?.PortOrder, transactionId = session?.Id, status = session == null ? "Available" : store.IsActive(session) ? "Charging" : "Finished",
                    voltage = session?.Voltage, current = session?.Current, power = session?.Power, energy = session?.EnergyConsumed, duration = session?.ChargeTime
                };
            });

            #endregion

            #region Test-only

            Map("POST", "/test/rfid/{id:long}", (c, b) =>
            {
                long id = Id(c);
                store.Port(id);
                var value = Q(c, "value") ?? Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
                store.CardsAtPorts[id] = value;
                store.Touch("rfid/" + id);
                return value;
            });
            Map("POST", "/test/ports/{id:long}/status", (c, b) =>
            {
                store.SetPort(store.Port(Id(c)), Enum.Parse<PortStatusEnum>(Q(c, "value") ?? "Available"));
                return true;
            });
            Map("POST", "/test/clock", (c, b) =>
            {
                store.ClockOffset += QL(c, "seconds") ?? 0;
                store.Tick();
                return store.Now;
            });
            Map("GET", "/test/feedback", (c, b) => store.Feedback);
            Map("GET", "/test/mail", (c, b) => store.Mail);

            #endregion
        }
    }
}
