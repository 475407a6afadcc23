/*
 * Defines the serializable record of one charging session, plus a small from/to interval value
 * type compared by content. Each stored time in ChargingSessionData is a nullable epoch number,
 * serialized and mapped under the name without the Epochtime suffix, and is paired with a
 * read-only DateTime? view that calls Epochtime.ToDateTime on every read. TableAttr and ColumnAttr
 * state the ChargingSession column behind each property and whether it is an id, an update key or
 * updatable. The nested customer, car, station, port, tariff and payment objects are created empty
 * with the session and travel beside the flat ids rather than being derived from them.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Value pair compared by content: two instances with the same From and To are equal whatever
	/// their identity, and they serialize under the lower-case names from and then to.
	/// </summary>
	[DataContract]
	public class HoursInterval
	{
		/// <summary>
		/// Leaves both bounds at 0 until the setters run.
		/// </summary>
		public HoursInterval() { }

		public HoursInterval(long from, long to)
        {
			From = from;
			To = to;
        }

		[DataMember(Order = 0, Name = "from")]
		public long From { get; set; }
		[DataMember(Order = 1, Name = "to")]
		public long To { get; set; }

		/// <summary>
		/// Returns false for null and for any object that is not a HoursInterval; a derived
		/// instance with the same bounds also counts as equal.
		/// </summary>
		public override bool Equals(object obj)
        {
			return obj is HoursInterval && ((HoursInterval)obj).From == From && ((HoursInterval)obj).To == To;
        }

		/// <summary>
		/// Adds the two long hash codes, so equal intervals hash alike; swapped bounds collide,
		/// e.g. (3, 8) and (8, 3) both give 11, since a small non-negative long hashes to its own
		/// value. An int sum past int.MaxValue wraps in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
        {
			return From.GetHashCode() + To.GetHashCode();
        }
	}

	/// <summary>
	/// Every data member here sets EmitDefaultValue = false, so a member holding its default is
	/// left out of serialized output: null for nullable fields, 0 for Id and
	/// SavedValueDateEpochtime, false for the plain bools.
	/// </summary>
	[DataContract]
	[TableAttr(Name = "ChargingSession")]
	public class ChargingSessionData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }
		/// <summary>
		/// CustomerId and CustomerIdNew both name the CustomerId column: this one is flagged as an
		/// update key, the other as updatable under parameter CustomerIdNew, so the key value and
		/// the value to write travel as separate parameters.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public long? CustomerId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "CustomerId", ParamName = "CustomerIdNew", IsUpdatable = true)]
		public long? CustomerIdNew { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? CarId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? StationId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? PortId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? ExternalId { get; set; }
		/// <summary>
		/// Serialized under the name SessionReceiveDate; the DateTime? property below is computed
		/// from this number and has no DataMember, so it never travels in the contract.
		/// </summary>
		[DataMember(Name = "SessionReceiveDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name="SessionReceiveDate", IsUpdatable = false)]
		public long? SessionReceiveDateEpochtime { get; set; }
		public DateTime? SessionReceiveDate => Epochtime.ToDateTime(SessionReceiveDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? RFIDId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string RFIDValue { get; set; }
		[DataMember(Name = "SessionStartDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "SessionStartDate", IsUpdatable = false)]
		public long? SessionStartDateEpochtime { get; set; }
		public DateTime? SessionStartDate => Epochtime.ToDateTime(SessionStartDateEpochtime);
		[DataMember(Name = "SessionStopDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "SessionStopDate")]
		public long? SessionStopDateEpochtime { get; set; }
		public DateTime? SessionStopDate => Epochtime.ToDateTime(SessionStopDateEpochtime);
		[DataMember(Name = "ReservationStartDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ReservationStartDate")]
		public long? ReservationStartDateEpochtime { get; set; }
		public DateTime? ReservationStartDate => Epochtime.ToDateTime(ReservationStartDateEpochtime);
		[DataMember(Name = "ReservationStopDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ReservationStopDate")]
		public long? ReservationStopDateEpochtime { get; set; }
		public DateTime? ReservationStopDate => Epochtime.ToDateTime(ReservationStopDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? ReservationTime { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? MaxReservationTime { get; set; }
		[DataMember(Name = "ChargeStartDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ChargeStartDate")]
		public long? ChargeStartDateEpochtime { get; set; }
		public DateTime? ChargeStartDate => Epochtime.ToDateTime(ChargeStartDateEpochtime);
		[DataMember(Name = "ChargeStopDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ChargeStopDate")]
		public long? ChargeStopDateEpochtime { get; set; }
		public DateTime? ChargeStopDate => Epochtime.ToDateTime(ChargeStopDateEpochtime);
		[DataMember(Name = "LastValueDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "LastValueDate")]
		public long? LastValueDateEpochtime { get; set; }
		public DateTime? LastValueDate => Epochtime.ToDateTime(LastValueDateEpochtime);
		/// <summary>
		/// Non-nullable, with a data member but no column attribute; a value of 0 is dropped from
		/// serialized output.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public long SavedValueDateEpochtime { get; set; }
		/// <summary>
		/// LastEnergyConsumedPerSecond likewise has no column attribute and is carried only through
		/// the contract.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public double? LastEnergyConsumedPerSecond { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? EnergyMeterStart { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? EnergyMeterStop { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? ChargeTime { get; set; }
		/// <summary>
		/// These two flags have neither DataMember nor ColumnAttr, so they live only in memory and
		/// are not part of the serialized session.
		/// </summary>
		public bool ChargeTimeFromChargingStation { get; set; }
		public bool NewChargingSession { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? MaxChargeTime { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? EnergyConsumed { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? MaxEnergyConsumed { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? BatteryPercentage { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? StartBatteryPercentage { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? MaxBatteryPercentage { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? Timeout { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? Voltage { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? Current { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? MaxCurrent { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? CurrentPhase1 { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? CurrentPhase2 { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? CurrentPhase3 { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? Power { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? PaymentAmount { get; set; }
		/// <summary>
		/// Same old/new pairing on one column as CustomerId, except that the base property is
		/// flagged not updatable rather than as an update key; ReservationTariffId follows the same
		/// pattern.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? TariffId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "TariffId", ParamName = "TariffIdNew", IsUpdatable = true)]
		public long? TariffIdNew { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? ReservationTariffId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ReservationTariffId", ParamName = "ReservationTariffIdNew", IsUpdatable = true)]
		public long? ReservationTariffIdNew { get; set; }
		/// <summary>
		/// Status and DriverStatus are capped at 32 characters by their column attribute; FrontEnd
		/// is capped at 16 and not updatable.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32)]
		public string Status { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32)]
		public string DriverStatus { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string FrontEnd { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32)]
		public string StopReason { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? PaymentId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public bool? PaymentHolded { get; set; }

		[DataMember(Name = "PortStoppedDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "PortStoppedDate")]
		public long? PortStoppedDateEpochtime { get; set; }
		public DateTime? PortStoppedDate => Epochtime.ToDateTime(PortStoppedDateEpochtime);

		[DataMember(Name = "IdleStartDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "IdleStartDate")]
		public long? IdleStartDateEpochtime { get; set; }
		public DateTime? IdleStartDate => Epochtime.ToDateTime(IdleStartDateEpochtime);
		[DataMember(Name = "IdleStopDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "IdleStopDate")]
		public long? IdleStopDateEpochtime { get; set; }
		public DateTime? IdleStopDate => Epochtime.ToDateTime(IdleStopDateEpochtime);
		/// <summary>
		/// Unlike the idle start and stop dates, IdleTime has no DateTime view and is kept as a
		/// plain number.
		/// </summary>
		[DataMember(Name = "IdleTime", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "IdleTime")]
		public long? IdleTime { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? IdlePaymentAmount { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? IdleTariffId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? IdlePaymentId { get; set; }
		/// <summary>
		/// Both idle flags carry data members but no column attributes, and a false value is
		/// omitted when serialized.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool IsIdleDelayedOrStarted { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool SentIdleNotification { get; set; }

		// Object data
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public CustomerData Customer { get; set; } = new CustomerData();
		/// <summary>
		/// Each nested object, like Customer above, starts as an empty instance when a session is
		/// constructed, so callers can fill its fields without null checks; nothing ties these
		/// objects to CarId, StationId and the other flat ids, which are set separately.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public CarData Car { get; set; } = new CarData();
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public StationData Station { get; set; } = new StationData();
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public PortData Port { get; set; } = new PortData();
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData Tariff { get; set; } = new TariffData();
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData ReservationTariff { get; set; } = new TariffData();
		/// <summary>
		/// The ChargingSession back-reference inside PaymentData starts null, so creating payments
		/// here does not recurse into creating another session.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public PaymentData Payment { get; set; } = new PaymentData();
		/// <summary>
		/// IdleTariff and IdlePayment are separate instances from Tariff and Payment, so idle
		/// charges can be filled without touching the charging ones.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData IdleTariff { get; set; } = new TariffData();
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public PaymentData IdlePayment { get; set; } = new PaymentData();
		/// <summary>
		/// Non-nullable, so its default (zero) value is omitted on serialization; ReservationStatus
		/// is nullable and is omitted only when null.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public ChargingSessionState StateOfChargingStation { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public eReservationStatus? ReservationStatus { get; set; }
	}
}
