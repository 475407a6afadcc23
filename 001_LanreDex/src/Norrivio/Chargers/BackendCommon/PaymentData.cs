/*
 * Defines the persisted and serialized payment record: amount fields, the services and accounts on
 * each side, external ids, and a status and error text flagged as auditable. Dates follow the
 * session pattern, with a nullable epoch number stored under the short name and a computed
 * DateTime? view produced by Epochtime.ToDateTime. Several columns are declared twice, once as a
 * key or fixed value and once as a New property that names the same column under its own
 * parameter, so current and new values stay apart. The customer object starts empty, while the
 * charging session reference starts null and is set by callers.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	[DataContract]
	[TableAttr(Name = "Payment")]
	public class PaymentData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }
		/// <summary>
		/// Same pairing as in the session record: CustomerId is the update key and CustomerIdNew
		/// writes the same column under parameter CustomerIdNew.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public long? CustomerId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "CustomerId", ParamName = "CustomerIdNew", IsUpdatable = true)]
		public long? CustomerIdNew { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? AmountHold { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? AmountPay { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? AmountPaid { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? Commission { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public double? AmountReceived { get; set; }
		/// <summary>
		/// Three-character cap, and not updatable once written.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 3, IsUpdatable = false)]
		public string Currency { get; set; }
		[DataMember(Name = "CreationDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "CreationDate", IsUpdatable = false)]
		public long? CreationDateEpochtime { get; set; }
		public DateTime? CreationDate => Epochtime.ToDateTime(CreationDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public bool? FlexibleHolding { get; set; }
		[DataMember(Name = "HoldDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "HoldDate")]
		public long? HoldDateEpochtime { get; set; }
		public DateTime? HoldDate => Epochtime.ToDateTime(HoldDateEpochtime);
		[DataMember(Name = "PaidDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "PaidDate")]
		public long? PaidDateEpochtime { get; set; }
		public DateTime? PaidDate => Epochtime.ToDateTime(PaidDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string PaymentType { get; set; }
		/// <summary>
		/// PaymentService and ToPaymentService each pair with a New property on the same column:
		/// the base one is flagged not updatable, the New one updatable under its own parameter
		/// name, and all four are capped at 16 characters.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string PaymentService { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "PaymentService", ParamName = "PaymentServiceNew", MaxLength = 16, IsUpdatable = true)]
		public string PaymentServiceNew { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? FromAccount { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string ToPaymentService { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ToPaymentService", ParamName = "ToPaymentServiceNew", MaxLength = 16, IsUpdatable = true)]
		public string ToPaymentServiceNew { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? ToAccount { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public long? ChargingSessionId { get; set; }
		/// <summary>
		/// Starts null because ChargingSessionData creates PaymentData instances in its
		/// initializers; creating a session here would recurse without end.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public ChargingSessionData ChargingSession { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? ExternalPaymentId { get; set; }
		/// <summary>
		/// IsAuditable is set on this total, Status and ErrorDescription, and explicitly cleared on
		/// ExchangeRate and ExternalReferenceId.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public double? AccountTotalAmount { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string Status { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128, IsAuditable = true)]
		public string ErrorDescription { get; set; }
		/// <summary>
		/// ErrorCode has no attributes, so it is neither a data member nor a mapped column and is
		/// dropped on serialization.
		/// </summary>
		public string ErrorCode { get; set; }
		/// <summary>
		/// Fifteen characters fit the longest dotted IPv4 text, such as 255.255.255.255.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 15)]
		public string IP { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Data { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = false)]
		public double? ExchangeRate { get; set; }
		[DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "UpdateDate")]
		public long? UpdateDateEpochtime { get; set; }
		public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string StripeSessionId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 100)]
		public string StripePaymentIntentId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = false)]
		public string ExternalReferenceId { get; set; }
		/// <summary>
		/// The explicit null initializer matches the default for bool?, so the member stays out of
		/// serialized output until it is set to true or false.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = false)]
		public bool? PaymentForIdle { get; set; } = null;
		/// <summary>
		/// Starts as an empty customer, unlike ChargingSession, so callers can fill it without a
		/// null check.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public CustomerData Customer { get; set; } = new CustomerData();
	}
}
