// Stand-in for the charging backend (a server that commands chargers): the in-memory data and the
// rules of sessions and payments. Every member is used under Lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Backend
{
    /// <summary>
    /// An error answered as its status with a RestApiErrorMessage body.
    /// </summary>
    public class ApiError : Exception
    {
        public ApiError(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>
    /// The contents of seed.json.
    /// </summary>
    public class Seed
    {
        public List<SeedCustomer> Customers { get; set; }
        public List<TariffData> Tariffs { get; set; }
        public List<PriceRulesetData> Rulesets { get; set; }
        public List<StationData> Stations { get; set; }
        public List<CarBaseInfo> Cars { get; set; }
        public Dictionary<string, double> Rates { get; set; }
        public long ChargerStationId { get; set; }
        public Dictionary<long, string> CardsAtPorts { get; set; }
    }

    public class SeedCustomer
    {
        public string Password { get; set; }
        public CustomerData Customer { get; set; }
    }

    public class Store
    {
        public readonly object Lock = new object();
        public readonly Dictionary<long, CustomerData> Customers = new Dictionary<long, CustomerData>();
        public readonly Dictionary<long, string> Passwords = new Dictionary<long, string>();
        public readonly Dictionary<string, long> Tokens = new Dictionary<string, long>();
        public readonly Dictionary<long, TariffData> Tariffs;
        public readonly Dictionary<long, PriceRulesetData> Rulesets;
        public readonly List<StationData> Stations;
        public readonly Dictionary<long, PortData> Ports;
        public readonly List<CarBaseInfo> Cars;
        public readonly Dictionary<string, double> Rates;
        public readonly Dictionary<long, ChargingSessionData> Sessions = new Dictionary<long, ChargingSessionData>();
        public readonly Dictionary<long, PaymentData> Payments = new Dictionary<long, PaymentData>();
        public readonly List<(long CustomerId, PushNotificationHistoryData Note)> Notes = new List<(long, PushNotificationHistoryData)>();
        public readonly Dictionary<long, string> CardsAtPorts = new Dictionary<long, string>();
        public readonly List<object> Feedback = new List<object>();
        public readonly List<object> Mail = new List<object>();
        public readonly long ChargerStationId;
        public long? ChargerSessionId;
        public long ClockOffset;
        /// <summary>
        /// Seconds a session waits for its payment before it is cancelled.
        /// </summary>
        public const long UnpaidTimeout = 900;
        long nextId = 1000;
        long counter;
        readonly string boot = Guid.NewGuid().ToString("N").Substring(0, 6);
        readonly Dictionary<string, long> versions = new Dictionary<string, long>();
        TaskCompletionSource<bool> changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        readonly Timer timer;

        public Store(string seedPath)
        {
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath));
            foreach (var item in seed.Customers)
            {
                Customers[item.Customer.Id] = item.Customer;
                Passwords[item.Customer.Id] = item.Password;
            }
            Tariffs = seed.Tariffs.ToDictionary(t => t.Id);
            Rulesets = seed.Rulesets.ToDictionary(r => r.Id);
            Stations = seed.Stations;
            Ports = Stations.SelectMany(s => s.Ports).ToDictionary(p => p.Id);
            foreach (var port in Ports.Values)
            {
                port.Tariff = Tariff(port.TariffId);
                port.ReservationTariff = Tariff(port.ReservationTariffId);
                port.IdleTariff = null;
            }
            foreach (var tariff in Tariffs.Values.Where(t => t.PriceRulesetId != null))
            {
                tariff.PriceRuleset = Rulesets[(long)tariff.PriceRulesetId];
                tariff.PriceRuleset.Tariffs = null;
            }
            Cars = seed.Cars;
            Rates = seed.Rates;
            ChargerStationId = seed.ChargerStationId;
            foreach (var card in seed.CardsAtPorts ?? new Dictionary<long, string>())
            {
                CardsAtPorts[card.Key] = card.Value;
            }
            timer = new Timer(_ => { lock (Lock) { Tick(); } }, null, 1000, 1000);
        }

        public long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset;

        public long NewId() => ++nextId;

        public TariffData Tariff(long? id) => id != null && Tariffs.TryGetValue((long)id, out var tariff) ? tariff : null;

        public PortData Port(long id) => Ports.TryGetValue(id, out var port) ? port : throw new ApiError(404, "No such port");

        public StationData StationOf(PortData port) => Stations.First(s => s.Id == port.StationId);

        public static T Clone<T>(T item) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));

        #region Long polling

        public string Version(string topic) => boot + "." + (versions.TryGetValue(topic, out var v) ? v : 0);

        /// <summary>
        /// Marks topics changed and wakes every waiting poll.
        /// </summary>
        public void Touch(params string[] topics)
        {
            foreach (var topic in topics)
            {
                versions[topic] = ++counter;
            }
            var old = changed;
            changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            old.TrySetResult(true);
        }

        /// <summary>
        /// Answers read() at once for the marker "first" or a stale one, else when the topic
        /// changes or the wait is over. With ready, answers its first non-null value instead,
        /// or read() when the wait is over.
        /// </summary>
        public async Task<(string Marker, string Json)> Wait(string topic, string marker, TimeSpan wait, Func<object> read, Func<object> ready, CancellationToken token)
        {
            var deadline = DateTime.UtcNow + wait;
            while (true)
            {
                Task signal;
                lock (Lock)
                {
                    Tick();
                    var current = Version(topic);
                    bool due = DateTime.UtcNow >= deadline;
                    var value = ready != null ? ready() ?? (due ? read() : null)
                        : marker == null || marker == "first" || marker != current || due ? read() : null;
                    if (value != null)
                    {
                        return (current, JsonConvert.SerializeObject(value));
                    }
                    signal = changed.Task;
                }
                var left = deadline - DateTime.UtcNow;
                if (left > TimeSpan.Zero)
                {
                    await Task.WhenAny(signal, Task.Delay(left, token));
                }
                token.ThrowIfCancellationRequested();
            }
        }

        #endregion

        #region Customers

        public AccountData AccountOf(long? customerId, string type) =>
            customerId != null && Customers.TryGetValue((long)customerId, out var customer)
                ? customer.Accounts?.FirstOrDefault(a => a.AccountType == type && a.Deleted != true) : null;

        public void Notify(long? customerId, string type, string subject, string message)
        {
            var types = customerId != null && Customers.TryGetValue((long)customerId, out var customer) ? customer.NotificationTypes : null;
            if (customerId == null || !string.IsNullOrEmpty(types) && !types.Split(',').Contains(type))
            {
                return;
            }
            Notes.Add(((long)customerId, new PushNotificationHistoryData
            {
                Id = NewId(), Subject = subject, Message = message, SentDateEpochtime = Now, Recipients = null
            }));
            Touch("notifications/" + customerId);
        }

        #endregion

        #region Charging sessions

        public static bool IsAccount(string service) => service == PaymentServiceEnum.Account.ToString() || service == PaymentServiceEnum.AccountBonus.ToString();

        static double Positive(double amount) => Math.Max(0, amount);

        /// <summary>
        /// The cost of a reservation of reservationTime s, or of a charge limited by time (s)
        /// or energy (kWh), the missing one derived from the port's power.
        /// </summary>
        public double Estimate(PortData port, string service, long? reservationTime, long? chargeTime, double? energy)
        {
            if (reservationTime > 0)
            {
                return Positive(ChargingCommon.GetPaymentAmount(service, Tariff(port.ReservationTariffId), reservationTime, null, null, null));
            }
            double kw = port.MaxPower > 0 ? (double)port.MaxPower : 22;
            energy = energy ?? kw * chargeTime / 3600.0;
            chargeTime = chargeTime ?? (long?)(energy / kw * 3600);
            return Positive(ChargingCommon.GetPaymentAmount(service, null, null, Tariff(port.TariffId), chargeTime, energy));
        }

        public bool IsActive(ChargingSessionData session) => session.Status != ChargingSessionStatusEnum.SessionDone.ToString();

        /// <summary>
        /// Creates a session on a free port. Paid by the account it starts at once; paid by any
        /// other service it waits in SessionStart for its payment, which this stand-in never takes.
        /// </summary>
        public ChargingSessionData Start(long? customerId, PortData port, string frontEnd, long? carId, long? reservationTime, long? chargeTime, double? maxEnergy, string service)
        {
            if (reservationTime < 0 || chargeTime < 0 || maxEnergy < 0)
            {
                throw new ApiError(400, "Limits may not be negative");
            }
            if (port.Status != PortStatusEnum.Available.ToString() || Sessions.Values.Any(s => s.PortId == port.Id && IsActive(s)))
            {
                throw new ApiError(409, "The port is not available");
            }
            bool reservation = reservationTime > 0;
            var tariff = reservation ? Tariff(port.ReservationTariffId) : Tariff(port.TariffId);
            if (reservation && tariff == null)
            {
                throw new ApiError(400, "This port cannot be reserved");
            }
            long now = Now;
            // An unset limit of a charge is the largest one; SetChargingLimits caps it by the payment.
            var session = new ChargingSessionData
            {
                Id = NewId(), CustomerId = customerId, CarId = carId, StationId = port.StationId, PortId = port.Id, FrontEnd = frontEnd,
                TariffId = reservation ? null : port.TariffId, ReservationTariffId = reservation ? port.ReservationTariffId : null,
                MaxReservationTime = reservationTime ?? 0,
                MaxChargeTime = reservation ? 0 : chargeTime > 0 ? chargeTime : ChargingCommon.MaxChargeTime,
                MaxEnergyConsumed = reservation ? 0 : maxEnergy > 0 ? maxEnergy : ChargingCommon.MaxEnergyConsumed,
                SessionReceiveDateEpochtime = now, SessionStartDateEpochtime = now, Status = ChargingSessionStatusEnum.SessionStart.ToString(),
                Customer = null, Car = null, Station = null, Port = null, Tariff = null, ReservationTariff = null, Payment = null, IdleTariff = null, IdlePayment = null
            };
            bool paid = customerId != null && tariff?.PaymentReqired == true && tariff.Price > 0.00001;
            double hold = 0;
            AccountData account = null;
            if (paid)
            {
                double estimate = reservation || chargeTime > 0 || maxEnergy > 0 ? Estimate(port, service, reservationTime, chargeTime, maxEnergy) : 0;
                if (IsAccount(service))
                {
                    account = AccountOf(customerId, service == PaymentServiceEnum.Account.ToString() ? "Main" : "Bonus");
                    double available = account?.AvailableAmount ?? 0;
                    if (available < 0.01)
                    {
                        throw new ApiError(402, "Insufficient funds on the account");
                    }
                    hold = estimate > 0 ? Math.Min(estimate, available) : available;
                }
                else
                {
                    hold = estimate > 0 ? estimate : Estimate(port, service, null, null, ChargingCommon.MaxEnergyConsumed);
                }
                hold = Math.Round(hold, 2);
            }
            if (!ChargingCommon.SetChargingLimits(session, reservation ? tariff : null, reservation || !paid ? null : tariff, hold))
            {
                throw new ApiError(402, "The payment does not cover the shortest session");
            }
            Sessions[session.Id] = session;
            if (paid)
            {
                var payment = new PaymentData
                {
                    Id = NewId(), CustomerId = customerId, AmountHold = hold, Currency = tariff.Currency, CreationDateEpochtime = now,
                    PaymentType = PaymentTypeEnum.Spending.ToString(), PaymentService = service, ChargingSessionId = session.Id, Customer = null,
                    Status = (account != null ? PaymentStatusEnum.Holded : PaymentStatusEnum.Wait).ToString(), FromAccount = account?.Id
                };
                Payments[payment.Id] = payment;
                session.PaymentId = payment.Id;
                if (account != null)
                {
                    account.AvailableAmount -= hold;
                    account.HoldedAmount = (account.HoldedAmount ?? 0) + hold;
                    payment.HoldDateEpochtime = now;
                    session.PaymentHolded = true;
                    Touch("customer/" + customerId);
                }
                else
                {
                    session.PaymentAmount = hold;
                    SetPort(port, PortStatusEnum.Reserved);
                    return session;
                }
            }
            Begin(session);
            return session;
        }

        /// <summary>
        /// Starts the reservation or the charge of a session that needs no more payment.
        /// </summary>
        public void Begin(ChargingSessionData session)
        {
            long now = Now;
            var port = Ports[(long)session.PortId];
            var station = StationOf(port);
            if (session.MaxReservationTime > 0)
            {
                session.Status = ChargingSessionStatusEnum.ReservationStarted.ToString();
                session.ReservationStartDateEpochtime = now;
                session.ReservationTime = 0;
                SetPort(port, PortStatusEnum.Reserved);
                Notify(session.CustomerId, "RO", "Reservation started", $"{station.Name}, {port.Name}: reserved for {session.MaxReservationTime / 60} min");
                return;
            }
            session.Status = ChargingSessionStatusEnum.ChargingStarted.ToString();
            session.ChargeStartDateEpochtime = now;
            session.ChargeTime = 0;
            session.EnergyMeterStart = 0;
            var capacity = Car(session)?.BatteryCapacity;
            if (capacity > 0)
            {
                session.StartBatteryPercentage = session.BatteryPercentage = 20;
            }
            ChargingCommon.CalculateEnergyConsumed(now, session, port.Voltage, port.Current, null, null, null, null, null, null, port.MaxPower, null);
            SetPort(port, PortStatusEnum.Occupied);
            Notify(session.CustomerId, "CS", "Charging started", $"{station.Name}, {port.Name}: charging at {port.MaxPower} kW");
        }

        public CarData Car(ChargingSessionData session) =>
            session.CarId == null || session.CustomerId == null || !Customers.TryGetValue((long)session.CustomerId, out var customer) ? null
                : customer.Cars?.FirstOrDefault(c => c.Id == session.CarId);

        public void SetPort(PortData port, PortStatusEnum status)
        {
            port.Status = status.ToString();
            port.UpdateDateEpochtime = Now;
            Touch("stations", "port/" + port.Id);
        }

        /// <summary>
        /// Brings running sessions up to now: energy at the port's power, cost, limits, the end
        /// of reservations whose time is up, and the cancelling of sessions left unpaid.
        /// </summary>
        public void Tick()
        {
            long now = Now;
            foreach (var session in Sessions.Values.ToList())
            {
                if (session.Status == ChargingSessionStatusEnum.ReservationStarted.ToString())
                {
                    session.ReservationTime = now - session.ReservationStartDateEpochtime;
                    if (session.ReservationTime >= session.MaxReservationTime)
                    {
                        EndReservation(session);
                    }
                }
                else if (session.Status == ChargingSessionStatusEnum.SessionStart.ToString() && now - session.SessionStartDateEpochtime > UnpaidTimeout)
                {
                    Stop(session, false);
                }
                else if (session.Status == ChargingSessionStatusEnum.ChargingStarted.ToString())
                {
                    var port = Ports[(long)session.PortId];
                    ChargingCommon.CalculateEnergyConsumed(now, session, port.Voltage, port.Current, null, null, null, null, null, null, port.MaxPower, null);
                    session.ChargeTime = Math.Min((long)(now - session.ChargeStartDateEpochtime), (long)session.MaxChargeTime);
                    session.EnergyConsumed = Math.Min((double)session.EnergyConsumed, (double)session.MaxEnergyConsumed);
                    var capacity = Car(session)?.BatteryCapacity;
                    if (capacity > 0)
                    {
                        session.BatteryPercentage = Math.Min(100, (double)session.StartBatteryPercentage + (double)session.EnergyConsumed / (double)capacity * 100);
                    }
                    var payment = Payment(session);
                    double cost = Positive(ChargingCommon.GetPaymentAmount(payment?.PaymentService, null, null, Tariff(session.TariffId), session.ChargeTime, session.EnergyConsumed));
                    session.PaymentAmount = payment?.AmountHold > 0 ? Math.Min(cost, (double)payment.AmountHold) : payment == null ? 0 : cost;
                    ChargingCommon.VerifyChargingLimits(session, (s, reason) => StopCharging(s, reason));
                }
            }
        }

        public PaymentData Payment(ChargingSessionData session) =>
            session.PaymentId != null && Payments.TryGetValue((long)session.PaymentId, out var payment) ? payment : null;

        public void StopCharging(ChargingSessionData session, StopReasonEnum reason)
        {
            long now = Now;
            session.ChargeStopDateEpochtime = session.SessionStopDateEpochtime = now;
            session.Status = ChargingSessionStatusEnum.SessionDone.ToString();
            session.StopReason = reason.ToString();
            session.StateOfChargingStation = ChargingSessionState.Finished;
            session.EnergyMeterStop = session.EnergyConsumed;
            session.Power = session.Current = 0;
            var port = Ports[(long)session.PortId];
            SetPort(port, PortStatusEnum.Available);
            Settle(session, session.PaymentAmount ?? 0);
            Notify(session.CustomerId, "CD", "Charging finished",
                string.Format(CultureInfo.InvariantCulture, "{0}, {1}: {2:0.00} kWh, {3:0.00} {4}", StationOf(port).Name, port.Name, session.EnergyConsumed, session.PaymentAmount ?? 0, Tariff(session.TariffId)?.Currency));
        }

        public void EndReservation(ChargingSessionData session)
        {
            long now = Now;
            session.ReservationStopDateEpochtime = session.SessionStopDateEpochtime = now;
            session.ReservationTime = Math.Min(now - (long)session.ReservationStartDateEpochtime, (long)session.MaxReservationTime);
            session.Status = ChargingSessionStatusEnum.SessionDone.ToString();
            var payment = Payment(session);
            session.PaymentAmount = payment == null ? 0 : Positive(ChargingCommon.GetPaymentAmount(payment.PaymentService, Tariff(session.ReservationTariffId), session.ReservationTime, null, null, null));
            var port = Ports[(long)session.PortId];
            SetPort(port, PortStatusEnum.Available);
            Settle(session, (double)session.PaymentAmount);
            Notify(session.CustomerId, "RO", "Reservation finished", $"{StationOf(port).Name}, {port.Name}: the reservation has ended");
        }

        /// <summary>
        /// Ends a session at any stage: a waiting one is cancelled and its payment reversed.
        /// </summary>
        public void Stop(ChargingSessionData session, bool reservationOnly)
        {
            if (session.Status == ChargingSessionStatusEnum.ReservationStarted.ToString())
            {
                session.ReservationStatus = eReservationStatus.Canceled;
                EndReservation(session);
            }
            else if (session.Status == ChargingSessionStatusEnum.ChargingStarted.ToString() && !reservationOnly)
            {
                StopCharging(session, StopReasonEnum.StoppedByCustomer);
            }
            else if (session.Status == ChargingSessionStatusEnum.SessionStart.ToString())
            {
                session.Status = ChargingSessionStatusEnum.SessionDone.ToString();
                session.SessionStopDateEpochtime = Now;
                session.StopReason = StopReasonEnum.StoppedByCustomer.ToString();
                session.StateOfChargingStation = ChargingSessionState.Finished;
                session.PaymentAmount = 0;
                SetPort(Ports[(long)session.PortId], PortStatusEnum.Available);
                Settle(session, 0);
            }
        }

        /// <summary>
        /// Charges the cost: from the account hold (the rest is released), or out of what a
        /// payment service paid. An unpaid payment is reversed.
        /// </summary>
        void Settle(ChargingSessionData session, double cost)
        {
            var payment = Payment(session);
            if (payment == null)
            {
                return;
            }
            long now = Now;
            payment.UpdateDateEpochtime = now;
            if (payment.Status != PaymentStatusEnum.Holded.ToString() && payment.Status != PaymentStatusEnum.Paid.ToString())
            {
                payment.Status = PaymentStatusEnum.Reversed.ToString();
                return;
            }
            double hold = payment.AmountHold ?? 0;
            cost = Math.Round(Math.Min(cost, hold), 2);
            var account = payment.FromAccount == null ? null
                : Customers[(long)payment.CustomerId].Accounts.First(a => a.Id == payment.FromAccount);
            if (account != null)
            {
                account.HoldedAmount -= hold;
                account.AvailableAmount += hold - cost;
                account.TotalAmount -= cost;
                account.UpdateDateEpochtime = now;
                payment.AccountTotalAmount = account.TotalAmount;
            }
            else if (hold - cost > 0.001)
            {
                payment.Comments = string.Format(CultureInfo.InvariantCulture, "{0:0.00} returned", hold - cost);
            }
            payment.AmountPay = payment.AmountPaid = cost;
            payment.PaidDateEpochtime = now;
            payment.Status = PaymentStatusEnum.Paid.ToString();
            Touch("customer/" + payment.CustomerId);
        }

        /// <summary>
        /// The payment page address: LiqPay takes its checkout query, the others a page here.
        /// </summary>
        public static string PaymentString(PaymentData payment, string baseUrl, string redirectUrl)
        {
            if (payment.PaymentService?.StartsWith(PaymentServiceEnum.LiqPay.ToString()) == true)
            {
                var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                {
                    version = 3, action = payment.ChargingSessionId != null ? "hold" : "pay", amount = payment.AmountHold ?? payment.AmountPay,
                    currency = payment.Currency, order_id = payment.Id.ToString(), result_url = redirectUrl, server_url = baseUrl + "/payment/" + payment.Id
                })));
                // LiqPay checks the signature as the Base64 of the SHA-1 of the merchant's private
                // key, the data and the private key again. Here a fixed text takes the key's
                // place, so LiqPay's checkout would not accept this query, unlike one signed with
                // a real private key.
                var signature = Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes("stand-in" + data + "stand-in")));
                return "data=" + Uri.EscapeDataString(data) + "&signature=" + Uri.EscapeDataString(signature);
            }
            return baseUrl + "/payment/" + payment.Id;
        }

        #endregion

        #region Views

        public StationData StationView(StationData station, bool withPorts = true, bool withTariffs = true)
        {
            if (withPorts && withTariffs)
            {
                return station;
            }
            var copy = Clone(station);
            copy.Ports = withPorts ? copy.Ports : null;
            foreach (var port in copy.Ports ?? new List<PortData>())
            {
                port.Tariff = port.ReservationTariff = port.IdleTariff = null;
            }
            return copy;
        }

        /// <summary>
        /// The session with its station, port, tariffs, car and payment filled in.
        /// </summary>
        public ChargingSessionData SessionView(ChargingSessionData session)
        {
            session.Station = Stations.FirstOrDefault(s => s.Id == session.StationId);
            session.Port = Ports[(long)session.PortId];
            session.Tariff = Tariff(session.TariffId);
            session.ReservationTariff = Tariff(session.ReservationTariffId);
            session.Car = Car(session);
            session.Payment = Payment(session);
            return session;
        }

        /// <summary>
        /// The price lines of a tariff's ruleset: one per rule, its price after the rule's actions.
        /// </summary>
        public PriceRulesetOverview Overview(TariffData tariff)
        {
            var overview = new PriceRulesetOverview
            {
                RulesetName = tariff?.PriceRuleset?.Name ?? tariff?.Name,
                OriginalPrice = (tariff?.Price ?? 0).ToString("0.00", CultureInfo.InvariantCulture),
                PriceItems = new List<PriceItem>()
            };
            var rules = tariff?.PriceRuleset?.RulesJSON == null ? new List<PriceRule>() : JsonConvert.DeserializeObject<List<PriceRule>>(tariff.PriceRuleset.RulesJSON);
            foreach (var rule in rules.OrderBy(r => r.Order))
            {
                double price = tariff.Price ?? 0;
                foreach (var action in rule.Actions ?? new List<PriceRuleAction>())
                {
                    double value = double.Parse(action.Value, CultureInfo.InvariantCulture);
                    price = action.Operation switch
                    {
                        "replace" => value, "add" => price + value, "sub" => price - value,
                        "multby" => price * value, "divideby" => price / value, _ => price
                    };
                }
                var condition = rule.Conditions?.FirstOrDefault();
                overview.PriceItems.Add(new PriceItem
                {
                    DaysOfWeek = condition?.DayOfWeek == null ? null : string.Join(", ", condition.DayOfWeek.Select(d => CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames[d])),
                    // A rule with no hours holds all day.
                    Hours = condition?.BetweenHours ?? new HoursInterval(0, 24),
                    Price = Math.Round(price, 2).ToString("0.00", CultureInfo.InvariantCulture),
                    Exceptions = null
                });
            }
            return overview;
        }

        #endregion
    }
}
