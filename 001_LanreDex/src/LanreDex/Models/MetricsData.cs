/*
 * Describes one metrics sample for a charging session, keyed by session and a Unix-seconds
 * timestamp. Limit and phase values default to -1, which CurrentPhase reads as an absent phase 2
 * or 3. The two computed properties have empty setters, so any assignment to them is ignored and
 * they always derive from the stored fields.
 */
using Norrivio.Chargers.BackendCommon;
using System;

namespace LanreDex.Models
{
    public class MetricsData
    {

        public int Id { get; set; }

        public int SessionId { get; set;}
        public long Timestamp { get; set; }

        /// <summary>
        /// Timestamp is read as seconds since the Unix epoch. A value of 0 gives 00:00 UTC on the
        /// epoch day, shifted to the device's local time.
        /// </summary>
        public DateTime TimestampDateTime { get => DateTimeOffset.FromUnixTimeSeconds(Timestamp).DateTime.ToLocalTime(); set {
            } }
        public double Voltage { get; set; }

        /// <summary>
        /// Sums VoltagePhaseN × MaxCurrent / 1000 over the phases. Phases 2 and 3 add 0 when they
        /// are -1, but phase 1 is always included. Example: phases 230, 230, -1 with MaxCurrent 16
        /// give 3.68 + 3.68 + 0 = 7.36.
        /// </summary>
        public double CurrentPhase { get => VoltagePhase1*MaxCurrent/1000 + ( VoltagePhase2 == -1 ? 0 : VoltagePhase2 * MaxCurrent / 1000) + (VoltagePhase3 == -1 ? 0 : VoltagePhase3 * MaxCurrent / 1000);  set {
            }
        }
        public double Current { get; set; }
        public double EnergyMeter { get; set; }
        public int ChargeTime { get; set; }
        public int BatteryPercentage { get; set; }
        public string DriverStatus { get; set; }

        public double MaxCurrent { get; set; } = -1;
        public double VoltagePhase1 { get; set; } = -1;
        public double VoltagePhase2 { get; set; } = -1;
        public double VoltagePhase3 { get; set; } = -1;

        public double CurrentPhase1 { get; set; } = -1;
        public double CurrentPhase2 { get; set; } = -1;
        public double CurrentPhase3 { get; set; } = -1;
        public double Power { get; set; } = -1;
    }
}
