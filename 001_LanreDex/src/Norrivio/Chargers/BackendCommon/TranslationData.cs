/*
 * Defines the persisted and serialized translation entry: a field name, a name and a two-character
 * language describe what is translated, alongside the translated value, a verified flag, a
 * customer id, an update time kept as an epoch number with a DateTime? view, and comments.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	[DataContract]
	[TableAttr(Name = "Translation")]
	public class TranslationData
	{
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public long Id { get; set; }
		/// <summary>
		/// FieldName, Name and Language are flagged not updatable, with caps of 16, 255 and 2
		/// characters; Value and the later columns carry no such flag.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string FieldName { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 255, IsUpdatable = false)]
		public string Name { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 2, IsUpdatable = false)]
		public string Language { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public bool? IsVerified { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 255)]
		public string Value { get; set; }
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public long? CustomerId { get; set; }
		[DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "UpdateDate")]
		public long? UpdateDateEpochtime { get; set; }
		public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }
	}
}
