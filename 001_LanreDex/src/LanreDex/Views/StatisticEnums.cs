/*
 * Choices for what the statistics show and over which time span.
 */
namespace LanreDex.Views
{
        #region Enums

        enum StatisticMode
        {
            Cost,
            EnergyKVH,
            Time
        }

        enum StatisticTime
        {
            Day,
            Week,
            Month,
            Year,
            AnyDate
        }

        #endregion
}
