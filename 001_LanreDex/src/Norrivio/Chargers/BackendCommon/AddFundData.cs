using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Answer to a top-up: PaymentString is the payment page the customer is sent to.
	/// </summary>
	[DataContract]
	public class AddFundData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string PaymentString { get; set; }
	}
}
