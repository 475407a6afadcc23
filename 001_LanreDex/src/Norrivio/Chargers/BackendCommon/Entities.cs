/*
 * Describes push notification history records and their per-recipient links as data contracts
 * mapped to tables through TableAttr and ColumnAttr. A history row holds the sender id, subject,
 * message and flags. Each recipient row ties one history id to one recipient id. Sender,
 * Recipients and PushNotificationHistory carry no ColumnAttr, so they are serialized but not
 * mapped as columns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	#region Push notification history

	[DataContract, TableAttr(Name = "PushNotificationHistory")]
	public class PushNotificationHistoryData
	{
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		[ColumnAttr]
		public long SenderId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public CustomerData Sender { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Subject { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 254)]
		public string Message { get; set; }

		/// <summary>
		/// Serialized and mapped under the name SentDate, but holds epoch time; the SentDate
		/// property below converts it on read.
		/// </summary>
		[DataMember(Name = "SentDate", IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(Name = "SentDate")]
		public long? SentDateEpochtime { get; set; }

		/// <summary>
		/// Has no DataMember or ColumnAttr, so it is only computed and is neither sent nor stored.
		/// </summary>
		public DateTime? SentDate => Epochtime.ToDateTime(SentDateEpochtime);

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public bool? SendToAll { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public bool? Deleted { get; set; } = false;

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<CustomerData> Recipients { get; set; } = new List<CustomerData>();
	}

	[DataContract, TableAttr(Name = "PushNotificationHistoryRecipient")]
	public class PushNotificationHistoryRecipientData
	{
		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr]
		public long PushNotificationHistoryId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public PushNotificationHistoryData PushNotificationHistory { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = false)]
		[ColumnAttr]
		public long RecipientId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public CustomerData Recipient { get; set; }
	}

	#endregion
}
