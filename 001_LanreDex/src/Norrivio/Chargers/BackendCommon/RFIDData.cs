/*
 * A customer's RFID record as sent to and read from the backend by DataManager's RFID calls; every
 * member is optional and is left out of the serialized output while it holds its default value.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// An RFID card or a Plug&amp;Charge id of a customer; Type holds the RfidType name.
	/// </summary>
	[DataContract]
	public class RFIDData
	{
		/// <summary>
		/// This is not nullable, so an Id of 0 is omitted; DataManager puts it in the URL of update
		/// and block calls.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64 Id { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? CustomerId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Comments { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Type { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool? Deleted { get; set; }

		/// <summary>
		/// SetRFIDBlockStatus sends only whether this equals true, so null counts as unblocked.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool? Blocked { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? CreationDateEpochtime { get; set; }
	}
}
