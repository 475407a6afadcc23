using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
   {
	/// <summary>
	/// Tariff row. The formula column holds up to 8192 characters. Description has no ColumnAttr,
	/// so it travels in the contract but is not mapped as a column. PriceEvaluated and the ruleset
	/// objects are likewise unmapped: they are filled separately from Price and PriceRulesetId.
	/// </summary>
	[DataContract]
   [TableAttr(Name = "Tariff")]
	public class TariffData
      {
      /// <summary>Identificativo</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

		/// <summary>Codice rete di ricarica</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string NetworkName { get; set; }

		/// <summary>Nome</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true)]
		public string Name { get; set; }

		/// <summary>Descrizione</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Description { get; set; }

		/// <summary>Indica se è necessario il pagamento</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? PaymentReqired { get; set; }

		/// <summary>Tipo di prezzo:
		/// Kwh => Prezzo per Kwh
		/// Time = > Prezzo per minuti
		/// Fixed => Prezzo fisso
		/// </summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsAuditable = true)]
		public string PriceType { get; set; }
     
		/// <summary>Prezzo in corso</summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? Price { get; set; }

		/// <summary>Prezzo in corso campo calcolato</summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public Double? PriceEvaluated { get; set; }

		/// <summary>Formula di calcolo del prezzo</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 8192, IsAuditable = true)]
		public string PriceFormula { get; set; }

		/// <summary>Valuta</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 3, IsAuditable = true)]
		public string Currency { get; set; }
      
      /// <summary>Commenti</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }

		/// <summary>Indica se la tariffa è stata eliminata</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? Deleted { get; set; }
	    
      /// <summary>Identificativo set di regole</summary>
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr]
      public Int64? PriceRulesetId { get; set; }

		/// <summary>Set di regole</summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
      public PriceRulesetData PriceRuleset { get; set; }

		/// <summary>
		/// Summary of the linked ruleset, used for display and serialization only. It is not mapped
		/// to a column and has no default instance, so it stays null unless it is filled in.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public PriceRulesetOverview PriceRulesetOverview { get; set; }
	   }

   /// <summary>
   /// Serialization-only view of a ruleset with an explicit member order. Prices are held as
   /// strings, so any formatting is done before they are set here.
   /// </summary>
   [DataContract]
   public class PriceRulesetOverview
      {
      /// <summary>Nome del set di regole</summary>
      [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = false)]
      public String RulesetName { get; set; }

      /// <summary>Prezzo originale</summary>
      [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = false)]
      public String OriginalPrice { get; set; }

      /// <summary>Lista di prezzi in base a categorie clienti, giorni settimana, fascia oraria e relative eccezioni eventuali a cui corrisponde il prezzo relativo</summary>
      [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = false)]
      public List<PriceItem> PriceItems { get; set; }
      }

   /// <summary>
   /// One displayed price line that applies to the listed categories, customers, days and hours.
   /// Exceptions nest recursively and start as an empty list, which is not null, so an empty list
   /// is still emitted unless it is cleared to null.
   /// </summary>
   [DataContract]
   public class PriceItem
      {
      /// <summary>Categorie clienti a cui si applica il prezzo abbinato</summary>
      [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = false)]
      public List<CategoryData> Categories { get; set; }

      /// <summary>Clienti a cui si applica il prezzo abbinato</summary>
      [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = false)]
      public List<CustomerData> Customers { get; set; }

      /// <summary>Giorni a cui si applica il prezzo abbinato</summary>
      [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = false)]
      public String DaysOfWeek { get; set; }

      /// <summary>Fascia oraria a cui si applica il prezzo abbinato</summary>
      [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = false)]
      public HoursInterval Hours { get; set; }

      /// <summary>Prezzo applicato</summary>
      [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = false)]
      public String Price { get; set; }

      /// <summary>Lista di eccezioni valide per il prezzo corrente</summary>
      [DataMember(Order = 5, IsRequired = false, EmitDefaultValue = false)]      
      public List<PriceItem> Exceptions { get; set; } = new List<PriceItem>();
      }

   /// <summary>
   /// Stored ruleset. The rules themselves live as JSON text in RulesJSON, whose column has no
   /// MaxLength, rather than as PriceRule objects. The linked tariffs are a related list that is
   /// not mapped as a column.
   /// </summary>
   [DataContract]
   [TableAttr(Name = "PriceRuleset")]   
   public class PriceRulesetData
      {
		/// <summary>Identificativo</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

		/// <summary>Nome</summary>							
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 64, IsAuditable = true)]
		public string Name { get; set; }

		/// <summary>Codice rete di ricarica</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 32, IsAuditable = true)]
		public string NetworkName { get; set; }

		/// <summary>Data creazione</summary>	
		[DataMember(Name = "CreationDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "CreationDate", IsUpdatable = false)]
		public Int64? CreationDateEpochtime { get; set; }
		/// <summary>
		/// Read-only conversion of CreationDateEpochtime. It is null when the epoch value is null.
		/// </summary>
		public DateTime? CreationDate => Epochtime.ToDateTime(CreationDateEpochtime);

		/// <summary>Data ultimo aggiornamento</summary>	
		[DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(Name = "UpdateDate")]
		public Int64? UpdateDateEpochtime { get; set; }
		/// <summary>
		/// Read-only conversion of UpdateDateEpochtime. It is null when the epoch value is null.
		/// </summary>
		public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);

		/// <summary>Regole</summary>						
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr]
		public string RulesJSON { get; set; }
		
		/// <summary>Descrizione</summary>		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Description { get; set; }		

		/// <summary>Indica se il set di regole è stato eliminato</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? Deleted { get; set; }

      #region RELATED DATA      
      /// <summary>Tariffe che utilizzano questo set di regole</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
      public List<TariffData> Tariffs { get; set; } = new List<TariffData>();
      #endregion
	   }
	}
