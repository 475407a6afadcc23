/*
 * Holds a customer with profile fields, password fields, preferences and the lists of cars, RFID
 * tags, favorites and accounts. Every member is optional and is left out of the serialized data
 * while it holds its default value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Customer row as the backend sends it. Settings, NotificationDeliveries and NotificationTypes
	/// are comma-separated lists of enum names.
	/// </summary>
	[DataContract]
	public class CustomerData
	{
		/// <summary>
		/// Id is a non-nullable Int64, so an Id of 0 is never written.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64 Id { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Email { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? Phone { get; set; }

		/// <summary>
		/// Password and OldPassword are null by default and are then omitted; once set, they are
		/// written with the rest of the record.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Password { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string OldPassword { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string FirstName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string LastName { get; set; }

		/// <summary>
		/// Sex is nullable, so only null is omitted; false is still written.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool? Sex { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public DateTime? BirthDate { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Country { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Town { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Address { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string PostIndex { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Language { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string DefaultCurrency { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string CustomerType { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string OrganizationName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string AccessRights { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Settings { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string NotificationDeliveries { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string NotificationTypes { get; set; }

		/// <summary>
		/// Compared with a car's Id to mark the default car in the car list.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? DefaultCarId { get; set; }

		/// <summary>
		/// An object built with new starts with empty lists, not null ones; an empty list is not a
		/// default value and is still written.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<CarData> Cars { get; set; } = new List<CarData>();

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<RFIDData> RFIDs { get; set; } = new List<RFIDData>();

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<FavoriteData> Favorites { get; set; } = new List<FavoriteData>();

		/// <summary>
		/// Holds AccountData, the base that CustomerAccount extends with its display strings.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<AccountData> Accounts { get; set; } = new List<AccountData>();
	}
}
