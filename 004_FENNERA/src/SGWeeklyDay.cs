namespace FENNERA
{
    /// <summary>
    /// Day of the week.
    /// </summary>
    public enum SGWeeklyDay
    {
        /// <summary>
        /// The first member, MonDay, is 0, so the values do not match System.DayOfWeek, where
        /// Sunday is 0.
        /// </summary>
        MonDay,
        TueDay,
        WedDay,
        ThuDay,
        FriDay,
        SatDay,
        SunDay,
    }
}
