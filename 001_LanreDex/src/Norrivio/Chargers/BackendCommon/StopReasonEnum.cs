namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Why a charging session ended; each member has one text for every language.
	/// </summary>
	public enum StopReasonEnum
	{
		[Translation("Charging complete")]
		Full,
		[Translation("No energy consumption")]
		NoEnergyConsumption,
		[Translation("Energy limit reached")]
		MaxEnergyConsumed,
		[Translation("Battery limit reached")]
		MaxBatteryPercentage,
		[Translation("Time limit reached")]
		MaxChargeTime,
		[Translation("Stopped by customer")]
		StoppedByCustomer
	}

	public enum AccessTypeEnum
	{
		[Translation("Public")]
		Public,
		[Translation("Restricted")]
		Restricted,
		[Translation("Unknown")]
		Unknown
	}

	public enum AccessRightEnum
	{
		User,
		Admin
	}
}
