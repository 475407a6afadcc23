/*
 * Defines two persisted records: a currency row holding a short code, and an exchange rate that
 * links a base and a target currency by id, with the rate and an update time.
 */
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	[DataContract]
	[TableAttr(Name = "Currency")]
	public class CurrencyData
	{
		/// <summary>
		/// IsRequired = true makes DataContractSerializer reject incoming data that lacks the
		/// member; the symbol strings below are optional and carry no column attribute.
		/// </summary>
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 3, IsUpdatable = false)]
		public string Currency { get; set; }
	}

	[DataContract]
	[TableAttr(Name = "ExchangeRates")]
	public class ExchangeRatesData
	{
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = false, IsUpdateKey = false)]
		public long BaseCurrencyId { get; set; }
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = false, IsUpdateKey = false)]
		public long TargetCurrencyId { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]

		public string BaseCurrencySymbol { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]

		public string TargetCurrencySymbol { get; set; }
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = true)]
		public double Rate { get; set; }
		/// <summary>
		/// UpdateDate is a plain long with no DateTime view, unlike the UpdateDateEpochtime pairs
		/// in the payment and translation records.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdatable = true)]
		public long UpdateDate { get; set; }
	}
}
