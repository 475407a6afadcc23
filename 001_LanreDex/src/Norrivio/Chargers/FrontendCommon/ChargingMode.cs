namespace Norrivio.Chargers.FrontendCommon
{
	/// <summary>
	/// How a session is limited: open (until stopped), by minutes or by kilowatt-hours.
	/// </summary>
	public enum ChargingMode
	{
		Unknown,
		OpenCharge,
		Minute,
		Kilowatt
	}
}
