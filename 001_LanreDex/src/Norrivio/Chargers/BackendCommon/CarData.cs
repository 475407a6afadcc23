/*
 * The car record as the backend exchanges it. Every member is optional and left out of the
 * serialized data while it holds its default, so an Id of 0 or a null brand is not sent.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	[DataContract]
	public class CarData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64 Id { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Int64? CustomerId { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Brand { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Model { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string RegNumber { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Double? BatteryCapacity { get; set; }
	}
}
