/*
 * Holds one port status snapshot, keyed by its own Id together with StationId and PortId. It
 * records Status, ErrorCode and Connected, plus a creation time kept as an epoch number.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
	{
	/// <summary>
	/// All three keys are marked IsUpdateKey, and the epoch creation column is marked IsUpdatable =
	/// false. Null members and an Id of 0 are left out of serialized output.
	/// </summary>
	[DataContract]
	[TableAttr(Name = "PortStatus")]
	public class PortStatusData
      {
		#region OPERATIONAL DATA      
		/// <summary>Identificativo</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

		/// <summary>Identificativo stazione</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public Int64? StationId { get; set; }

      /// <summary>Identificativo porta</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public Int64? PortId { get; set; }

		/// <summary>Data creazione</summary>	
		[DataMember(Name = "CreationDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "CreationDate", IsUpdatable = false)]
		public Int64? CreationDateEpochtime { get; set; }
		/// <summary>
		/// Recomputed from CreationDateEpochtime on each read and not serialized. The
		/// "CreationDate" key holds the epoch number instead.
		/// </summary>
		public DateTime? CreationDate => Epochtime.ToDateTime(CreationDateEpochtime);

		/// <summary>Stato</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32)]
		public string Status { get; set; }

		/// <summary>Codice di errore</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string ErrorCode { get; set; }

		//<summary>Flag connesso al veicolo "Acquisita"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? Connected { get; set; }
		#endregion
	   }
	}
