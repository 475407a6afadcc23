namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// State of the charging station for a session (ChargingSessionData.StateOfChargingStation):
    /// ChargingProcessView waits while Charging and closes itself once Finished.
    /// </summary>
    public enum ChargingSessionState
    {
        Charging,
        Finished
    }
}
