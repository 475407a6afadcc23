/*
 * Describes one charging station as a serializable record. It holds descriptive, location, contact
 * and payment fields, a status, soft-delete and hide flags, epoch-based timestamps, and two
 * related lists: its ports and the network administrators. Stored fields carry both DataMember and
 * ColumnAttr. The related lists carry only DataMember. The DateTime properties are computed from
 * the epoch numbers and are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
   {
	/// <summary>
	/// Ports and NetworkAdmins start as empty lists when a station is built with new, so code can
	/// add to them without a null check. Each PortData in Ports has its own StationId, and nothing
	/// here keeps it equal to this Id. Latitude and Longitude are nullable doubles with no range
	/// check. The Country column is limited to two characters. Null members are omitted on output,
	/// and an Id of 0 is dropped because Id is non-nullable.
	/// </summary>
	[DataContract]
   [TableAttr(Name = "Station")]
	public class StationData
      {
      #region OPERATIONAL DATA      
      /// <summary>Identificativo</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

		/// <summary>Nome</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true, IsTranslatable = true)]
		public string Name { get; set; }

		/// <summary>Descrizione</summary>				
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 255, IsAuditable = true, IsTranslatable = true)]
		public string Description { get; set; }

		/// <summary>Latitudine</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? Latitude { get; set; }

      /// <summary>Longitudine</summary>
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? Longitude { get; set; }

      /// <summary>Messaggio di informazione da mostrare nella mappa degli impianti</summary>	
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 255, IsAuditable = true, IsTranslatable = true)]
		public string InfoMessage { get; set; }

		/// <summary>Codice rete di ricarica</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string NetworkName { get; set; }

		/// <summary>Telefoni di riferimento</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true)]
		public string Phones { get; set; }		

      /// <summary>Paese</summary>						
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 2, IsAuditable = true)]
		public string Country { get; set; }

		/// <summary>Regione</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true, IsTranslatable = true)]
		public string Region { get; set; }

		/// <summary>Città</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true, IsTranslatable = true)]
		public string Town { get; set; }

		/// <summary>Codice postale</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string PostIndex { get; set; }

		/// <summary>Indirizzo</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128, IsAuditable = true, IsTranslatable = true)]
		public string Address { get; set; }

      /// <summary>Sito web</summary>						
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128, IsAuditable = true)]
		public string Web { get; set; }

      /// <summary>URL immagine degli impianti di ricarica</summary>						
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 4096)]
		public string PictureURL { get; set; }

		/// <summary>Descrizione degli orari di apertura</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true, IsTranslatable = true)]
		public string OpenHours { get; set; }

		/// <summary>Tipo di accesso</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string AccessType { get; set; }

		/// <summary>Tipo di pagamento</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true, IsTranslatable = true)]
		public string PaymentType { get; set; }

	   /// <summary>Stato dell'impianto</summary>						
	   [DataMember(IsRequired = false, EmitDefaultValue = false)]
	   [ColumnAttr(MaxLength = 32, IsAuditable = true)]
	   public string Status { get; set; }
      #endregion

      #region DATABASE DATA
      /// <summary>Data creazione</summary>	
      [DataMember(Name = "CreationDate", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(Name = "CreationDate", IsUpdatable = false)]
      public Int64? CreationDateEpochtime { get; set; }
      /// <summary>
      /// Converts CreationDateEpochtime with Epochtime.ToDateTime on every read. The value stored
      /// and sent is the epoch number under the name "CreationDate", and its column is marked
      /// IsUpdatable = false.
      /// </summary>
      public DateTime? CreationDate => Epochtime.ToDateTime(CreationDateEpochtime);

      /// <summary>Data ultimo aggiornamento</summary>	
      [DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(Name = "UpdateDate")]
      public Int64? UpdateDateEpochtime { get; set; }
      /// <summary>
      /// Same conversion, applied to UpdateDateEpochtime, whose column does not set IsUpdatable =
      /// false. To change this value, set the epoch property, because this getter has no setter.
      /// </summary>
      public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);

      /// <summary>Commenti</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }

      /// <summary>Indica se l'impianto è stato eliminato</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? Deleted { get; set; }		

      /// <summary>Indica se l'impianto è da nascondere</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? Hidden { get; set; }
      #endregion
      
      #region RELATED DATA      
      /// <summary>Porte</summary>	
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<PortData> Ports { get; set; } = new List<PortData>();

      /// <summary>Amministratori della rete di ricarica a cui è collegato l'impianto</summary>	
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
      public List<CustomerData> NetworkAdmins { get; set; } = new List<CustomerData>();
      #endregion
   }
}
