/*
 * Holds a snapshot of backend statistics as a data contract. The top-level struct carries scalar
 * figures and five nested structs of grouped counters, and every top-level member is marked
 * EmitDefaultValue = false, so zeros, nulls and all-default groups are left out of the serialized
 * form. All the types are structs: copying a StatisticData copies every nested counter with it,
 * and a change made through one copy never reaches another.
 */
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Opting into a data contract means only members marked DataMember are serialized, so a new
    /// public field added without the attribute never appears in the output.
    /// </summary>
    [DataContract]
    public struct StatisticData
    {
        /// <summary>
        /// The Name in each attribute, not the field identifier, is the serialized key, so a field
        /// can be renamed freely, but changing a Name breaks any reader expecting the old key. This
        /// figure is a string, so a null leaves the key out entirely, while an empty string still
        /// writes the key with empty content.
        /// </summary>
        [DataMember(Name = "ChargingSessionsActive", EmitDefaultValue = false)]
        public string ChargingSessionsActive;
        /// <summary>
        /// Nullable so that null, not zero, is the default that gets dropped. A value of 0.0 is
        /// still emitted, which lets a reader tell a zero total from an absent one: null writes no
        /// key, while 0.0 writes the key with 0.
        /// </summary>
        [DataMember(Name = "PaymentAddFunds24h", EmitDefaultValue = false)]
        public double? PaymentAddFunds24h;
        [DataMember(Name = "PaymentSpending24h", EmitDefaultValue = false)]
        public double? PaymentSpending24h;
        /// <summary>
        /// Plain long counters are dropped whenever they are 0, so after a round trip a missing key
        /// and a real zero both read back as 0, and nothing can tell the two apart.
        /// </summary>
        [DataMember(Name = "PortsConnected", EmitDefaultValue = false)]
        public long PortsConnected;
        [DataMember(Name = "TranslationsNotVerified", EmitDefaultValue = false)]
        public long TranslationsNotVerified;
        [DataMember(Name = "AuditQueue", EmitDefaultValue = false)]
        public long AuditQueue;
        /// <summary>
        /// The account amounts follow the same nullable pattern as the payment figures above, so an
        /// amount that is really zero is still written, and only null is left out.
        /// </summary>
        [DataMember(Name = "AccountTotalAmountDeposit", EmitDefaultValue = false)]
        public double? AccountTotalAmountDeposit;
        [DataMember(Name = "AccountTotalAmountCredit", EmitDefaultValue = false)]
        public double? AccountTotalAmountCredit;
        [DataMember(Name = "AccountHoldedAmount", EmitDefaultValue = false)]
        public double? AccountHoldedAmount;
        /// <summary>
        /// These weekly and offline figures are strings like ChargingSessionsActive rather than
        /// numbers, so whatever text is assigned passes through unparsed and unchecked. Only null
        /// drops the key.
        /// </summary>
        [DataMember(Name = "ChargingSessionsFailedPayments7d", EmitDefaultValue = false)]
        public string ChargingSessionsFailedPayments7d;
        [DataMember(Name = "WrongEnergyConsumed7d", EmitDefaultValue = false)]
        public string WrongEnergyConsumed7d;
        [DataMember(Name = "FailedOfflineChargingSessions", EmitDefaultValue = false)]
        public string FailedOfflineChargingSessions;
        [DataMember(Name = "FailedOfflinePayments", EmitDefaultValue = false)]
        public string FailedOfflinePayments;
        [DataMember(Name = "OfflineChargingSessions7d", EmitDefaultValue = false)]
        public string OfflineChargingSessions7d;
        /// <summary>
        /// From here on the serialized keys carry a leading underscore that the field identifiers
        /// lack. Code that reads the struct by field and code that reads the serialized output must
        /// therefore use different spellings for the same figure.
        /// </summary>
        [DataMember(Name = "_CachedSessions", EmitDefaultValue = false)]
        public long CachedSessions;
        [DataMember(Name = "_CachedTranslations", EmitDefaultValue = false)]
        public long CachedTranslations;
        [DataMember(Name = "_CachedPriceEvaluations", EmitDefaultValue = false)]
        public long CachedPriceEvaluations;
        [DataMember(Name = "_UpTime", EmitDefaultValue = false)]
        public long UpTime;
        /// <summary>
        /// As a string, this member is written only when it is non-null. Clearing it back to null
        /// removes the key from the next serialization, rather than writing an empty value.
        /// </summary>
        [DataMember(Name = "_TraceError", EmitDefaultValue = false)]
        public string TraceError;

        /// <summary>
        /// The nested groups take a double-underscore key prefix. Being a struct, each group is
        /// never null, so with EmitDefaultValue off it is left out only when it equals its default
        /// value. For example, an AdditionalStatistics whose only non-default field is NewUsers24h
        /// = 3 is still written.
        /// </summary>
        [DataMember(Name = "__Additional", EmitDefaultValue = false)]
        public AdditionalStatistics Additional;
        /// <summary>
        /// Assigning a DBStatistics to this field copies all of its counters, so later changes to
        /// the source variable do not show up here.
        /// </summary>
        [DataMember(Name = "__DB", EmitDefaultValue = false)]
        public DBStatistics DB;
        /// <summary>
        /// To update a counter in place, go through the field path, as in stats.Functions.Ping++.
        /// Copying Functions into a local and incrementing that changes only the copy, unless it is
        /// assigned back.
        /// </summary>
        [DataMember(Name = "__Functions", EmitDefaultValue = false)]
        public CallStatistics Functions;
        /// <summary>
        /// PortStatistics and StationStatistics share key names such as Available, Construction and
        /// Unknown. They do not collide because each sits under its own group key.
        /// </summary>
        [DataMember(Name = "__Ports", EmitDefaultValue = false)]
        public PortStatistics Ports;
        [DataMember(Name = "__Stations", EmitDefaultValue = false)]
        public StationStatistics Stations;

        /// <summary>
        /// Combines long counts with string-valued subscription and call figures and a start time.
        /// Each numeric field starts at 0 and each string at null until it is assigned.
        /// </summary>
        public struct AdditionalStatistics
        {
            [DataMember(Name = "NewGuests24h", EmitDefaultValue = false)]
            public long NewGuests24h;
            [DataMember(Name = "NewUsers24h", EmitDefaultValue = false)]
            public long NewUsers24h;
            [DataMember(Name = "TotalCustomers", EmitDefaultValue = false)]
            public long TotalCustomers;
            [DataMember(Name = "ChargingSessions24h", EmitDefaultValue = false)]
            public long ChargingSessions24h;
            [DataMember(Name = "LastChargingSessionId", EmitDefaultValue = false)]
            public long LastChargingSessionId;
            [DataMember(Name = "Payments24h", EmitDefaultValue = false)]
            public long Payments24h;

            /// <summary>
            /// The underscore-prefixed members of this group are strings, so their empty state is
            /// null rather than zero, and no numeric meaning is enforced on their content.
            /// </summary>
            [DataMember(Name = "_CustomerFunctionCalls", EmitDefaultValue = false)]
            public string CustomerFunctionCalls;
            [DataMember(Name = "_PortsToSendRFID", EmitDefaultValue = false)]
            public string PortsToSendRFID;
            [DataMember(Name = "_SubscriptionChargingSessions", EmitDefaultValue = false)]
            public string SubscriptionChargingSessions;
            [DataMember(Name = "_SubscriptionActiveChargingSessionsInCustomer", EmitDefaultValue = false)]
            public string SubscriptionActiveChargingSessionsInCustomer;
            [DataMember(Name = "_SubscriptionActiveChargingSessionsInStation", EmitDefaultValue = false)]
            public string SubscriptionActiveChargingSessionsInStation;
            [DataMember(Name = "_SubscriptionCustomers", EmitDefaultValue = false)]
            public string SubscriptionCustomers;
            [DataMember(Name = "_SubscriptionPorts", EmitDefaultValue = false)]
            public string SubscriptionPorts;

            /// <summary>
            /// Its key uses the double-underscore prefix of the outer groups, even though the value
            /// is a single long that starts at 0 like the counters.
            /// </summary>
            [DataMember(Name = "__StartTime", EmitDefaultValue = false)]
            public long StartTime;
        }

        /// <summary>
        /// Holds one long per named category. The explicit Name on each attribute matches the
        /// identifier today, so a field can be renamed later without changing its key.
        /// </summary>
        public struct DBStatistics
        {
            [DataMember(Name = "Audit", EmitDefaultValue = false)]
            public long Audit;
            [DataMember(Name = "Session", EmitDefaultValue = false)]
            public long Session;
            [DataMember(Name = "Customer", EmitDefaultValue = false)]
            public long Customer;
            [DataMember(Name = "Car", EmitDefaultValue = false)]
            public long Car;
            [DataMember(Name = "Favorite", EmitDefaultValue = false)]
            public long Favorite;
            [DataMember(Name = "RFID", EmitDefaultValue = false)]
            public long RFID;
            [DataMember(Name = "Account", EmitDefaultValue = false)]
            public long Account;
            [DataMember(Name = "Tariff", EmitDefaultValue = false)]
            public long Tariff;
            [DataMember(Name = "Station", EmitDefaultValue = false)]
            public long Station;
            [DataMember(Name = "Port", EmitDefaultValue = false)]
            public long Port;
            [DataMember(Name = "PortStatus", EmitDefaultValue = false)]
            public long PortStatus;
            [DataMember(Name = "Payment", EmitDefaultValue = false)]
            public long Payment;
            [DataMember(Name = "ChargingSession", EmitDefaultValue = false)]
            public long ChargingSession;
            [DataMember(Name = "Translation", EmitDefaultValue = false)]
            public long Translation;
        }

        /// <summary>
        /// Unlike the other groups, these attributes give no Name, so each field's own identifier
        /// is its serialized key. Renaming any field here changes the output, and readers keyed on
        /// the old name stop seeing it.
        /// </summary>
        public struct CallStatistics
        {
            [DataMember(EmitDefaultValue = false)]
            public long Ping;
            [DataMember(EmitDefaultValue = false)]
            public long Echo;
            [DataMember(EmitDefaultValue = false)]
            public long SendFeedbackMessage;
            [DataMember(EmitDefaultValue = false)]
            public long GetLogs;

            [DataMember(EmitDefaultValue = false)]
            public long Login;
            [DataMember(EmitDefaultValue = false)]
            public long Logout;
            [DataMember(EmitDefaultValue = false)]
            public long RestorePassword;

            /// <summary>
            /// The counters are listed in blocks by the kind of call they count, and the blocks are
            /// split by blank lines. Adding a counter next to its block keeps the layout readable,
            /// but the position has no effect on the keys.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public long GetSession;
            [DataMember(EmitDefaultValue = false)]
            public long SearchSessions;

            [DataMember(EmitDefaultValue = false)]
            public long CreateCustomer;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateCustomer;
            [DataMember(EmitDefaultValue = false)]
            public long GetCustomer;
            [DataMember(EmitDefaultValue = false)]
            public long SearchCustomers;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteCustomer;

            [DataMember(EmitDefaultValue = false)]
            public long CreateCar;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateCar;
            [DataMember(EmitDefaultValue = false)]
            public long GetCars;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteCar;
            [DataMember(EmitDefaultValue = false)]
            public long CreateFavorite;
            [DataMember(EmitDefaultValue = false)]
            public long GetFavorites;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteFavorite;
            [DataMember(EmitDefaultValue = false)]
            public long CreateRFID;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateRFID;
            [DataMember(EmitDefaultValue = false)]
            public long GetRFIDs;
            [DataMember(EmitDefaultValue = false)]
            public long SearchRFIDs;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteRFID;

            [DataMember(EmitDefaultValue = false)]
            public long CreateAccount;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateAccount;
            [DataMember(EmitDefaultValue = false)]
            public long GetAccounts;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteAccount;
            [DataMember(EmitDefaultValue = false)]
            public long AddFunds;

            [DataMember(EmitDefaultValue = false)]
            public long CreateStation;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateStation;
            [DataMember(EmitDefaultValue = false)]
            public long GetStation;
            [DataMember(EmitDefaultValue = false)]
            public long SearchStations;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteStation;

            [DataMember(EmitDefaultValue = false)]
            public long CreatePort;
            [DataMember(EmitDefaultValue = false)]
            public long UpdatePort;
            [DataMember(EmitDefaultValue = false)]
            public long GetPort;
            [DataMember(EmitDefaultValue = false)]
            public long DeletePort;
            [DataMember(EmitDefaultValue = false)]
            public long ManagePort;
            [DataMember(EmitDefaultValue = false)]
            public long SearchPortStatuses;

            [DataMember(EmitDefaultValue = false)]
            public long CreateTariff;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateTariff;
            [DataMember(EmitDefaultValue = false)]
            public long GetTariff;
            [DataMember(EmitDefaultValue = false)]
            public long SearchTariffs;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteTariff;

            [DataMember(EmitDefaultValue = false)]
            public long CreateChargingSession;
            [DataMember(EmitDefaultValue = false)]
            public long UpdateChargingSession;
            [DataMember(EmitDefaultValue = false)]
            public long GetChargingSession;
            [DataMember(EmitDefaultValue = false)]
            public long SearchChargingSessions;
            [DataMember(EmitDefaultValue = false)]
            public long StartChargingSession;
            [DataMember(EmitDefaultValue = false)]
            public long StopReservation;
            [DataMember(EmitDefaultValue = false)]
            public long StopChargingSession;

            [DataMember(EmitDefaultValue = false)]
            public long CreatePayment;
            [DataMember(EmitDefaultValue = false)]
            public long UpdatePayment;
            [DataMember(EmitDefaultValue = false)]
            public long GetPayment;
            [DataMember(EmitDefaultValue = false)]
            public long GetPaymentAmountEstimation;
            [DataMember(EmitDefaultValue = false)]
            public long SearchPayments;

            [DataMember(EmitDefaultValue = false)]
            public long UpdateTranslation;
            [DataMember(EmitDefaultValue = false)]
            public long SearchTranslations;
            [DataMember(EmitDefaultValue = false)]
            public long DeleteTranslations;
            [DataMember(EmitDefaultValue = false)]
            public long SendPushNotification;
            [DataMember(EmitDefaultValue = false)]
            public long SearchPushNotifications;

            [DataMember(EmitDefaultValue = false)]
            public long CheckPassword;
            /// <summary>
            /// From here to the end of the struct the counters are int rather than long, so they
            /// top out at 2,147,483,647. In the default unchecked context, one more increment wraps
            /// to -2,147,483,648.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public int ReadRFID;
            [DataMember(EmitDefaultValue = false)]
            public int FixAccountAmount;
            [DataMember(EmitDefaultValue = false)]
            public int FixSessionAmount;
            [DataMember(EmitDefaultValue = false)]
            public int ReassignChargingSession;
            [DataMember(EmitDefaultValue = false)]
            public int ConvertCurrency;
            [DataMember(EmitDefaultValue = false)]
            public int GetLatestExchangeRates;
            [DataMember(EmitDefaultValue = false)]
            public int GetCurrencies;
            [DataMember(EmitDefaultValue = false)]
            public int GetExchangeRates;
            [DataMember(EmitDefaultValue = false)]
            public int StopIdlingSession;

            /// <summary>
            /// These catalog counters are int like the block above. Widening one to long changes
            /// only its range, not its key, because the key comes from the identifier.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public int GetCarCatalog;
            [DataMember(EmitDefaultValue = false)]
            public int CreateCarCatalogItem;
            [DataMember(EmitDefaultValue = false)]
            public int UpdateCarCatalogItem;
            [DataMember(EmitDefaultValue = false)]
            public int GetCarCatalogItems;
            [DataMember(EmitDefaultValue = false)]
            public int DeleteCarCatalogItem;

            [DataMember(EmitDefaultValue = false)]
            public int GetCustomerPushNotifications;
            [DataMember(EmitDefaultValue = false)]
            public int DeletePushNotification;

            [DataMember(EmitDefaultValue = false)]
            public int GetUnique;
            [DataMember(EmitDefaultValue = false)]
            public int CreateCategory;
            [DataMember(EmitDefaultValue = false)]
            public int UpdateCategory;
            [DataMember(EmitDefaultValue = false)]
            public int GetCategory;
            [DataMember(EmitDefaultValue = false)]
            public int DeleteCategory;
            [DataMember(EmitDefaultValue = false)]
            public int SearchCategories;

            /// <summary>
            /// The price-ruleset counters close the group. Each starts at 0 and, like the rest of
            /// CallStatistics, keeps the identifier as its key.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public int TestPriceRuleset;
            [DataMember(EmitDefaultValue = false)]
            public int CreatePriceRuleset;
            [DataMember(EmitDefaultValue = false)]
            public int UpdatePriceRuleset;
            [DataMember(EmitDefaultValue = false)]
            public int GetPriceRuleset;
            [DataMember(EmitDefaultValue = false)]
            public int SearchPriceRulesets;
            [DataMember(EmitDefaultValue = false)]
            public int DeletePriceRuleset;
            [DataMember(EmitDefaultValue = false)]
            public int GeneratePriceRulesetOverview;
        }

        /// <summary>
        /// Holds one independent counter per port state name. Nothing here keeps their sum equal to
        /// PortsConnected or to any other total, so a producer that fills them must keep them
        /// consistent itself.
        /// </summary>
        public struct PortStatistics
        {
            [DataMember(Name = "Available", EmitDefaultValue = false)]
            public long Available;
            [DataMember(Name = "CablePlugged", EmitDefaultValue = false)]
            public long CablePlugged;
            [DataMember(Name = "Occupied", EmitDefaultValue = false)]
            public long Occupied;
            [DataMember(Name = "ChargingDone", EmitDefaultValue = false)]
            public long ChargingDone;
            [DataMember(Name = "Reserved", EmitDefaultValue = false)]
            public long Reserved;
            /// <summary>
            /// The states after Reserved are counted in the same way. A port in one of these states
            /// adds to exactly the counter the producer chooses, since the struct does no mapping
            /// of its own.
            /// </summary>
            [DataMember(Name = "NoPower", EmitDefaultValue = false)]
            public long NoPower;
            [DataMember(Name = "Construction", EmitDefaultValue = false)]
            public long Construction;
            [DataMember(Name = "Maintenance", EmitDefaultValue = false)]
            public long Maintenance;
            [DataMember(Name = "EmergencyStop", EmitDefaultValue = false)]
            public long EmergencyStop;
            [DataMember(Name = "Disabled", EmitDefaultValue = false)]
            public long Disabled;
            [DataMember(Name = "Failed", EmitDefaultValue = false)]
            public long Failed;
            [DataMember(Name = "EquipmentFault", EmitDefaultValue = false)]
            public long EquipmentFault;
            [DataMember(Name = "Updating", EmitDefaultValue = false)]
            public long Updating;
            [DataMember(Name = "Unknown", EmitDefaultValue = false)]
            public long Unknown;
        }

        /// <summary>
        /// A smaller state breakdown for stations with four counters, marked in the same way as the
        /// port group. As with ports, the counters do not have to add up to any total held
        /// elsewhere in StatisticData.
        /// </summary>
        public struct StationStatistics
        {
            [DataMember(Name = "Available", EmitDefaultValue = false)]
            public long Available;
            [DataMember(Name = "Disconnected", EmitDefaultValue = false)]
            public long Disconnected;
            [DataMember(Name = "Construction", EmitDefaultValue = false)]
            public long Construction;
            /// <summary>
            /// Unknown is a counter like the others. Whether a given station is tallied here or in
            /// one of the named states is decided entirely by the code that fills the struct.
            /// </summary>
            [DataMember(Name = "Unknown", EmitDefaultValue = false)]
            public long Unknown;
        }
    }
}
