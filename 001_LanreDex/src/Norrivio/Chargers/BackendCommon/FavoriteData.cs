using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// A favourite of a customer: GroupName names what ValueId points at ("station").
	/// </summary>
	[DataContract]
	public class FavoriteData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? CustomerId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string GroupName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? ValueId { get; set; }
	}
}
