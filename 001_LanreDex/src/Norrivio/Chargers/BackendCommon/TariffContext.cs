/*
 * Holds the customer, category ids and epoch timestamp used for tariff evaluation. A test variant
 * converts implicitly into it, and a result type reports the applied rule and prices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	public class TariffContext
	{
		public TariffContext(long customerId, long? timestamp = null)
		{
			CustomerId = customerId;
			// With no timestamp given, the current local time is converted to epoch time.
			Timestamp = timestamp == null ? Epochtime.ToEpochtime(DateTime.Now) : (long)timestamp;
		}

		/// <summary>
		/// Идентификатор абонента
		/// </summary>
		public long CustomerId { get; private set; }

		/// <summary>
		/// Список идентификаторов категорий
		/// </summary>
		public List<long> CategoryIds { get; set; }

		/// <summary>
		/// Метка времени в формате Epochtime
		/// </summary>
		public long Timestamp { get; private set; }

		/// <summary>
		/// Changes this instance in place rather than copying it: null arguments keep the current
		/// values, others overwrite them, and the same object is returned.
		/// </summary>
		public TariffContext CloneWith(long? customerId, long? timestamp)
		{
			CustomerId = (long)(customerId == null ? CustomerId : customerId);
			Timestamp = (long)(timestamp == null ? Timestamp : timestamp);
			return this;
		}

	}

	[DataContract]
	public class TestTariffContext
	{
		[DataMember]
		public string RulesJSON { get; set; }

		[DataMember]
		public long CustomerId { get; set; }

		[DataMember]
		public long Timestamp { get; set; }

		[DataMember]
		public List<long> CategoryIds { get; set; }

		[DataMember]
		public double Price { get; set; }

		/// <summary>
		/// Carries over the customer, timestamp and category ids; RulesJSON and Price are not
		/// copied.
		/// </summary>
		public static implicit operator TariffContext(TestTariffContext item)
			=> new TariffContext(item.CustomerId, item.Timestamp) { CategoryIds = item.CategoryIds };
	}

	[DataContract]
	public class PriceRulesetTestInfo
	{
		[DataMember]
		public string DebugMessage { get; set; }

		[DataMember]
		public int AppliedRule { get; set; }

		[DataMember]
		public double SourcePrice { get; set; }

		[DataMember]
		public double ResultPrice { get; set; }
	}
}
