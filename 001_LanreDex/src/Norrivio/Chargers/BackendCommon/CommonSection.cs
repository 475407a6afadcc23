/*
 * Plain data carriers: one holds database connection settings with pool size, timeout and retry
 * values, the other groups three configuration sections used as defaults.
 */
namespace Norrivio.Chargers.BackendCommon
{
	public struct ConnectionData
	{
		public string Host;
		public string Port;
		public string Database;
		public string User;
		public string Password;
		public int ConnectionPoolSize;
		public int Timeout;
		public int MaxAttempts;
		public int Delay;
	}


	public struct DefaultParamValues
	{
		public ChargingCommonSection ChargingCommonSection;
		public BillingManagerSection BillingManagerSection;
		public ChargingSessionSection ChargingSessionSection;
	}
}
