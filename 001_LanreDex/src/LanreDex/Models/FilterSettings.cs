/*
 * Holds the map filter choices: a station type flag, sets of accepted port types, levels and power
 * supplies, a status text, an online-only flag, the map type and a tariff. The three sets start
 * empty. Initialize refills each set with every value of its enum, which resets the filter to
 * everything selected.
 */
using Norrivio.Chargers.BackendCommon;
using System;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;

namespace LanreDex.Models
{
    public class FilterSettings
    {
        public bool StationType { get; set; }

        public HashSet<PortTypeEnum> PortTypes { get; set; } = new HashSet<PortTypeEnum>();

        public HashSet<LevelEnum> PortLevels { get; set; } = new HashSet<LevelEnum>();

        public string StationStatus { get; set; } = string.Empty;

        public HashSet<PowerSupplyEnum> CapacityTypes { get; set; } = new HashSet<PowerSupplyEnum>();

        public bool IsOnlyOnline { get; set; }

        public MapType MapType { get; set; }

        public StationCostType StationTariff { get; set; }

        public void Initialize()
        {
            // Each set is cleared before it is filled, so repeated calls give the same full set
            // whatever was selected before.
            PortTypes.Clear(); foreach (PortTypeEnum value in Enum.GetValues(typeof(PortTypeEnum))){PortTypes.Add(value);}
            PortLevels.Clear(); foreach (LevelEnum value in Enum.GetValues(typeof(LevelEnum))) { PortLevels.Add(value); }
            CapacityTypes.Clear(); foreach (PowerSupplyEnum value in Enum.GetValues(typeof(PowerSupplyEnum))) { CapacityTypes.Add(value); }
        }
    }

}
