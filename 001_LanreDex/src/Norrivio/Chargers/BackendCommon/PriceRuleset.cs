// Prezzi:
// a) Prezzo per kWh		[€ / kWh]
// b) Prezzo per minuto	[€ / minuto]
// c) Prezzo a transazione	[€ / transazione]

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
   {
   /// <summary>
   /// One pricing rule as written in the JSON rule text, using lower-case member names. These names
   /// must stay as they are for existing stored RulesJSON to keep deserializing.
   /// </summary>
   [DataContract]
   public class PriceRule
      {
      /// <summary>
      /// Unlike the other contracts, these members do not set EmitDefaultValue = false, so an Order
      /// of 0 and null lists are still written out.
      /// </summary>
      [DataMember(Order = 0, Name = "order")]
      public int Order { get; set; }

      /// <summary>
      /// Conditions that select when this rule applies.
      /// </summary>
      [DataMember(Order = 1, Name = "conditions")]
      public List<PriceRuleCondition> Conditions { get; set; }
      /// <summary>
      /// Actions applied to the price when this rule applies.
      /// </summary>
      [DataMember(Order = 2, Name = "actions")]
      public List<PriceRuleAction> Actions { get; set; }
      }

   /// <summary>
   /// Single condition over customer, category, hour range and weekday. The weekday numbering
   /// starts at Sunday = 0, which matches System.DayOfWeek.
   /// </summary>
   [DataContract]
   public class PriceRuleCondition
      {
      // Verifica se il cliente è uno tra quelli della lista
      [DataMember(Order = 0, Name = "customerIn")]
      public List<long> CustomerIn { get; set; }

      // Verifica se la categoria è una tra quelle della lista
      [DataMember(Order = 1, Name = "categoryIn")]
      public List<long> CategoryIn { get; set; }

      // Applica il prezzo in base all'orario
      [DataMember(Order = 2, Name = "betweenHours")]
      public HoursInterval BetweenHours { get; set; }

      // Applica il prezzo se il giorno è tra quelli stabiliti: 
      // 0: Domenica, 1: Lunedì, 2: Martedì, …, 6: Sabato
      [DataMember(Order = 3, Name = "dayOfWeek")]
      public List<int> DayOfWeek { get; set; }

      /// <summary>
      /// Nested conditions of the same shape, listed as exceptions to this condition.
      /// </summary>
      [DataMember(Order = 4, Name = "exceptions")]
      public List<PriceRuleCondition> Exceptions { get; set; }
      }

   /// <summary>
   /// A price change given as an operation name and a value string. The operation is plain text, so
   /// any spelling other than the listed names is not rejected by this type.
   /// </summary>
   [DataContract]
   public class PriceRuleAction
      {
      //Operazioni possibili sul costo
      //"replace": Sostituisce il costo, per esempio l'installatore paga 20€ fissi
      //"add": Aggiunge al costo, per esempio se c'è idle si aggiungono 2€ all'ora
      //"sub": Sottrae dal costo, per esempio con un dato abbonamento avrà uno sconto di 5€ su 20€ di ricarica
      //"multby": Moltiplica per un valore
      //"divideby: Divide per un valore
      [DataMember(Order = 0, Name = "operation")]
      public string Operation { get; set; }

      //Formula da applicare
      //valori possibili (Operation: value):
      // a) newPrice * 0.5 (Distributore sconto del 50%)
      // b) newPrice / 5
      [DataMember(Order = 1, Name = "value")]
      public string Value { get; set; }
      }
   }
