namespace Norrivio.Chargers.BackendCommon
{
    /// <summary>
    /// Reservation state of a session (ChargingSessionData.ReservationStatus): ReservProcessPage
    /// stops and returns to the active sessions once it reads Canceled.
    /// </summary>
    public enum eReservationStatus
    {
        Started,
        Stopped,
        Canceled
    }
}
