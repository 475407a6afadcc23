namespace LanreDex.Models
{
    public enum SessionTypeEnum
    {
        Charging,
        Reservation
    }

    /// <summary>
    /// Native stations come from the backend, Other ones from map search. The code names the
    /// backend's stations also StationFromBackend (Station) and Charging (the map filter).
    /// </summary>
    public enum StationType
    {
        Native,
        Other,
        StationFromBackend = Native,
        Charging = Native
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
