namespace LanreDex.Models
{
    public enum SessionTypeEnum
    {
        Charging,
        Reservation
    }

    /// <summary>
    /// Native stations come from the backend, Other ones from map search.
    /// </summary>
    public enum StationType
    {
        Native,
        Other,
        StationFromBackend,
        Charging
    }

    /// <summary>
    /// Cast from the filter's radio button index, so the order is fixed.
    /// </summary>
    public enum StationCostType
    {
        All,
        Free,
        Paid
    }

    public enum StationStatusView
    {
        Disavailable,
        Construction,
        Available,
        Reserved,
        Occupied,
        EmergencyStop,
        Other
    }
}
