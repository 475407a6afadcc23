/*
 * Plain settings holders; ChargingCommonSection carries charging defaults, and the other two
 * classes have no members.
 */
namespace Norrivio.Chargers.BackendCommon
{
	public class ChargingCommonSection
	{
		public double DefaultLowerCurrentLimit { get; set; }
		public int DefaultIdleDelay { get; set; }
		public bool DetectingIdleAtFirstCheckpoint { get; set; }
		public int IdleTimeToNotification { get; set; }
	}

	public class ChargingSessionSection
	{
	}

	public class BillingManagerSection
	{
	}
}
