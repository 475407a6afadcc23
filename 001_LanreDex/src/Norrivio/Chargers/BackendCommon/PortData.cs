/*
 * Describes one charging port as a serializable record: identity and owning station, hardware and
 * electrical ratings, tariff ids, live state, accumulated totals, sent and received flags, and
 * three nested TariffData objects. Stored values carry DataMember and ColumnAttr attributes. Each
 * DateTime property is a read-only conversion of a companion epoch number, so the number is what
 * is stored and sent. The nested tariffs and ChargedPercent travel in the contract but carry no
 * ColumnAttr. Currency carries neither attribute, so it stays out of the contract.
 */
using System;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
   {
	/// <summary>
	/// With EmitDefaultValue = false, nullable members are omitted only when null. An explicit
	/// false in Connected or SentTariff, or a 0 in Voltage, is still written, while an Id of 0 is
	/// dropped because Id is non-nullable. IdleDelay serializes as "DelayBeforeIdle", and the epoch
	/// properties use the plain date names. A port made with new gets Tariff, ReservationTariff and
	/// IdleTariff as empty TariffData instances rather than null. These objects are separate from
	/// TariffId, ReservationTariffId and IdleTariffId: setting one side does not update the other.
	/// </summary>
	[DataContract]
   [TableAttr(Name = "Port")]
	public class PortData
      {
      #region OPERATIONAL DATA      
      /// <summary>Identificativo</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

		/// <summary>Identificativo stazione a cui appartiene la porta</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public Int64? StationId { get; set; }

		/// <summary>Marca</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string Brand { get; set; }

		/// <summary>Modello</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string Model { get; set; }

		/// <summary>Numero di serie</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string SerialNumber { get; set; }

		/// <summary>Nome</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true, IsTranslatable = true)]
		public string Name { get; set; }

      /// <summary>Tipo</summary>						
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string PortType { get; set; }

		/// <summary>Livello</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string Level { get; set; }

		/// <summary>Voltaggio</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Int64? Voltage { get; set; }

      /// <summary>Corrente</summary>
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Int64? Current { get; set; }

		/// <summary>Potenza massima</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? MaxPower { get; set; }

		/// <summary>Alimentazione</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string PowerSupply { get; set; }

		/// <summary>Identificativo tariffa di ricarica</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Int64? TariffId { get; set; }

		/// <summary>Identificativo tariffa di prenotazione</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Int64? ReservationTariffId { get; set; }

		/// <summary>Stato</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = false)]
		public string Status { get; set; }

      /// <summary>Codice di errore</summary>						
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128, IsAuditable = false)]
		public string ErrorCode { get; set; }
      #endregion

      #region DATABASE DATA
      /// <summary>Data creazione</summary>	
      [DataMember(Name = "CreationDate", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(Name = "CreationDate", IsUpdatable = false)]
      public Int64? CreationDateEpochtime { get; set; }
      /// <summary>
      /// Derived on every read from CreationDateEpochtime via Epochtime.ToDateTime and never
      /// cached, so it follows the latest epoch value. It has no DataMember, so the serialized
      /// "CreationDate" key carries the raw number. The epoch column is marked IsUpdatable = false,
      /// unlike the update date.
      /// </summary>
      public DateTime? CreationDate => Epochtime.ToDateTime(CreationDateEpochtime);

      /// <summary>Data ultimo aggiornamento</summary>	
      [DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(Name = "UpdateDate")]
      public Int64? UpdateDateEpochtime { get; set; }
      /// <summary>
      /// Same on-read conversion, applied to UpdateDateEpochtime. Its column attribute does not set
      /// IsUpdatable = false. To change this value, set the epoch property, because this one has no
      /// setter.
      /// </summary>
      public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);

		/// <summary>Nome del driver</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16)]
		public string DriverName { get; set; }

		/// <summary>Stringa di connessione</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string ConnectionString { get; set; }

		/// <summary>Url filmato dimostrativo</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Video { get; set; }

		/// <summary>URL immagine tipologia di ricarica</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 4096)]
		public string PictureURL { get; set; }

		/// <summary>Numero progressivo di porta</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Int64? PortOrder { get; set; }
		
		/// <summary> Energia totale consumata "Acquisita"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Double? TotalEnergyConsumed { get; set; }

		/// <summary>Tempo totale di ricarica  "Acquisita"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Int64? TotalChargeTime { get; set; }
		
		/// <summary>Pagamento totale "Calcolato"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Double? TotalPaymentAmount { get; set; }
		
		/// <summary>Sessioni di ricarica totali "Acquisite"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Int64? TotalChargingSessions { get; set; }

		///<summary>Flag inviato"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? SentFreeRFIDs { get; set; }

		//<summary>Flag inviato ultima"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? SentPaymentRFIDs { get; set; }
		
		//<summary>Flag inviato ultima"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? SentTariff { get; set; }
		
		//<summary>Flag ricevuto ultima"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? ReceivedChargingSessions { get; set; }
		
		//<summary>Ultimo ID letto"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Int64? LastId { get; set; }
		
		//<summary>Valuta"</summary>	
      public String Currency { get; set; }

		/// <summary>Commenti</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }

		/// <summary>Data stimata fine ricarica</summary>	
		[DataMember(Name = "EstimatedStopDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "EstimatedStopDate")]
		public Int64? EstimatedStopDateEpochtime { get; set; }
		/// <summary>
		/// Converts EstimatedStopDateEpochtime on read. Both members share the name
		/// "EstimatedStopDate" for the wire and the column, and that name carries the number.
		/// </summary>
		public DateTime? EstimatedStopDate => Epochtime.ToDateTime(EstimatedStopDateEpochtime);

		/// <summary>Flag connesso al veicolo "Acquisita"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public Boolean? Connected { get; set; }

		/// <summary>Data ultima modifica connessione</summary>	
		[DataMember(Name = "ConnectionChangeDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "ConnectionChangeDate")]
      public Int64? ConnectionChangeDateEpochtime { get; set; }
		/// <summary>
		/// Converts ConnectionChangeDateEpochtime on read. Nothing in this class updates that epoch
		/// value when Connected changes, so a caller that wants the two to agree must set both.
		/// </summary>
		public DateTime? ConnectionChangeDate => Epochtime.ToDateTime(ConnectionChangeDateEpochtime);

		/// <summary>Indica se la porta è stata eliminata</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Boolean? Deleted { get; set; }

		//<summary>Percentuale di carica completata"</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Double? ChargedPercent { get; set; }

		/// <summary>Identificativo tariffa di idle</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Int64? IdleTariffId { get; set; }

      /// Livello corrente di interruzione carica
      [DataMember(Name = "LowerCurrentLimit", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr]
		public Double? LowerCurrentLimit { get; set; }

		/// <summary>Ritardo richiesto per lasciare in blocco la colonnina di ricarica</summary>	
		[DataMember(Name = "DelayBeforeIdle", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public int? IdleDelay { get; set; }
      #endregion
      
      #region RELATED DATA      
      /// <summary>Tariffa di ricarica</summary>	
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData Tariff { get; set; } = new TariffData();

		/// <summary>Tariffa di prenotazione</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData ReservationTariff { get; set; } = new TariffData();

		/// <summary>Tariffa di idle</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public TariffData IdleTariff { get; set; } = new TariffData();
		#endregion
	   }
	}
