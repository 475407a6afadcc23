/*
 * Holds one account row as a serializable record whose stored properties carry both DataMember and
 * ColumnAttr attributes, plus two read-only values derived from them. Only members marked
 * DataMember travel in the data contract. TotalAvailableAmount and UpdateDate are recomputed on
 * every read and are never serialized. Nothing here validates values or keeps the amounts
 * consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
   {
   /// <summary>
   /// Every serialized member sets EmitDefaultValue = false, so null members are dropped from
   /// output, and so is an Id of 0 because Id is a non-nullable Int64. TotalAvailableAmount adds
   /// AvailableAmount and MaxCreditLimit, treating null as 0. For example, 40 available with a 100
   /// credit limit gives 140, and both null gives 0.
   /// </summary>
   [DataContract]
   [TableAttr(Name = "Account")]
   public class AccountData
      {
      /// <summary>Identificativo</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsId = true, IsUpdateKey = true)]
		public Int64 Id { get; set; }

      /// <summary>Identificativo cliente a cui l'account è collegato</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsUpdateKey = true)]
		public Int64? CustomerId { get; set; }

      /// <summary>Tipo</summary>		
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 16, IsUpdatable = false)]
		public string AccountType { get; set; }

		/// <summary>Saldo totale dell'account</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? TotalAmount { get; set; }

		/// <summary>Saldo disponibile</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? AvailableAmount { get; set; }

		/// <summary>Saldo totale disponibile</summary>	
		public Double TotalAvailableAmount => AvailableAmount.GetValueOrDefault() + MaxCreditLimit.GetValueOrDefault();

		/// <summary>Saldo bloccato</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? HoldedAmount { get; set; }

		/// <summary>Valuta</summary>	
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 3, IsUpdatable = false)]
		public string Currency { get; set; }

		/// <summary>Limite massimo di credito</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? MaxCreditLimit { get; set; }

		/// <summary>Limite massimo di deposito</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? MaxDepositLimit { get; set; }

		/// <summary>Limite massimo per transazione</summary>			
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public Double? MaxTransactionLimit { get; set; }

      /// <summary>Data ultimo aggiornamento</summary>	
      [DataMember(Name = "UpdateDate", IsRequired = false, EmitDefaultValue = false)]
      [ColumnAttr(Name = "UpdateDate")]
      public Int64? UpdateDateEpochtime { get; set; }
      /// <summary>
      /// Converts UpdateDateEpochtime through Epochtime.ToDateTime on each access. The wire and
      /// column name "UpdateDate" belongs to the epoch number, not to this property.
      /// </summary>
      public DateTime? UpdateDate => Epochtime.ToDateTime(UpdateDateEpochtime);

      /// <summary>Commenti</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(MaxLength = 128)]
		public string Comments { get; set; }

      /// <summary>Indica se l'account è stato eliminato</summary>			
      [DataMember(IsRequired = false, EmitDefaultValue = false)]
		[ColumnAttr(IsAuditable = true)]
		public bool? Deleted { get; set; }		
      
      #region CONSTRUCTOR
      /// <summary>
      /// The constructor body is empty and the class has no initializers, so a new instance starts
      /// with Id 0 and every other property null.
      /// </summary>
      public AccountData()
		{            
      }
      #endregion
	   }
   }
