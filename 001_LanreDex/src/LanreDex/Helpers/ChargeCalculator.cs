/*
 * Estimates an AC charging session. A socket's voltage, current and phase count give the power
 * drawn. That power is capped at the car's AC limit and multiplied by a fixed 0.9 to get the power
 * delivered to the battery. From the delivered power, the battery capacity and the start and
 * target percentages, the calculator derives range per hour, range gained, charge time and cost.
 * The socket-type overload only looks up fixed socket figures and forwards them to the numeric
 * overload, which does all the work and returns a read-only IChargeInfo view of a private mutable
 * result.
 */
using System;
using System.Collections.Generic;
namespace LanreDex.Helpers
{
    public static class ChargeCalculator
    {
        public enum SocketType
        {
            One10Amp,
            One16Amp,
            One32Amp,
            Three16Amp,
            Three32Amp
        }

        public class SocketInfo
        {
            public double Volts { get; set; }

            public double Amps { get; set; }

            public int Phase { get; set; }
        }

        public class BatteryInfo
        {
            public double BatteryCapacity { get; set; }
            public double BatteryLevelStart { get; set; }
            public double BatteryLevelDesired { get; set; }
        }

        public class CarInfo
        {
            public double RangeMax { get; set; }
            public double AcMax { get; set; }
        }

        public interface IChargeInfo
        {
            double BatteryLevelDelta { get; }
            double RangeDelta { get; }
            double RangeStart { get; }
            double RangeDesired { get; }
            double PowerOutput { get; }
            double PowerInput { get; }
            TimeSpan Time { get; }
            double Speed { get; }
            double Price { get; }
        }

        private class ChargeInfo : IChargeInfo
        {
            public double BatteryLevelDelta { get; set; }
            public double RangeDelta { get; set; }
            public double RangeStart { get; set; }
            public double RangeDesired { get; set; }
            public double PowerOutput { get; set; }
            public double PowerInput { get; set; }
            public TimeSpan Time { get; set; }
            public double Speed { get; set; }
            public double Price { get; set; }
        }
        private static readonly Dictionary<SocketType, SocketInfo> SocketInfoDict = new Dictionary<SocketType, SocketInfo>()
        {
            {SocketType.One10Amp, new SocketInfo(){Amps = 10, Phase = 1, Volts = 230}},
            {SocketType.One16Amp, new SocketInfo(){Amps = 16, Phase = 1, Volts = 230}},
            {SocketType.One32Amp, new SocketInfo(){Amps = 32, Phase = 1, Volts = 230}},
            {SocketType.Three16Amp, new SocketInfo(){Amps = 16, Phase = 3, Volts = 400}},
            {SocketType.Three32Amp, new SocketInfo(){Amps = 32, Phase = 3, Volts = 400}}
        };

        public static IChargeInfo GetChargeInfo(SocketType socketType, BatteryInfo batteryInfo, CarInfo carInfo,
            double kwhPrice)
        {
            // A SocketType value cast from an integer outside the five defined members is not in
            // the table, so the lookup throws KeyNotFoundException.
            var socketInfo = SocketInfoDict[socketType];
            return GetChargeInfo(socketInfo.Volts, socketInfo.Amps, socketInfo.Phase, batteryInfo, carInfo, kwhPrice);
        }

        public static IChargeInfo GetChargeInfo(double volts, double amps, int phase, BatteryInfo batteryInfo, CarInfo carInfo, double kwhPrice)
        {
            var info = new ChargeInfo();

            // Start and target are swapped in place on the caller's BatteryInfo, so the delta is
            // never negative and the caller sees the reordered values afterwards.
            if (batteryInfo.BatteryLevelStart > batteryInfo.BatteryLevelDesired)
            {
                var tmp = batteryInfo.BatteryLevelStart;
                batteryInfo.BatteryLevelStart = batteryInfo.BatteryLevelDesired;
                batteryInfo.BatteryLevelDesired = tmp;
            }

            var batteryLevelDelta = batteryInfo.BatteryLevelDesired - batteryInfo.BatteryLevelStart;

            // Fixed fraction of the drawn power that is counted as reaching the battery.
            var constant = 0.9;

            // The square root of the phase count scales the line voltage: 1 × 230 × 16 / 1000 =
            // 3.68 kW for One16Amp, and √3 × 400 × 16 / 1000 ≈ 11.09 kW for Three16Amp.
            var kw = Math.Sqrt(phase) * volts * amps / 1000;

            double scaledPowerInput;
            double kw_out; //power output

            // With AcMax 11, Three16Amp's 11.09 kW is capped to 11 kW drawn and 9.9 kW delivered;
            // One16Amp stays at 3.68 kW drawn and 3.312 kW delivered.
            if (kw <= carInfo.AcMax) //compare with max charger capabilities
            {
                kw_out = kw * constant;

                scaledPowerInput = kw;
            }
            else
            {
                kw_out = (double)carInfo.AcMax * constant;
                scaledPowerInput = (double)carInfo.AcMax;
            }

            // Range added per hour: 3.312 kW into a 50 kWh battery with RangeMax 400 gives about
            // 26.5.
            info.Speed = kw_out * carInfo.RangeMax / batteryInfo.BatteryCapacity;

            info.RangeStart = carInfo.RangeMax * batteryInfo.BatteryLevelStart / 100;
            info.RangeDesired = carInfo.RangeMax * batteryInfo.BatteryLevelDesired / 100;
            info.RangeDelta = info.RangeDesired - info.RangeStart;

            // Same example from 20% to 80%: 50 / 3.312 × 60 / 100 ≈ 9.06 hours. Zero delivered
            // power makes this infinite or NaN, and TimeSpan.FromHours throws on either.
            var hourCount = batteryInfo.BatteryCapacity / kw_out * batteryLevelDelta / 100;

            info.Time = TimeSpan.FromHours(hourCount);

            if (info.Time.TotalHours < 0)
            {
                info.Time = TimeSpan.FromHours(0);
            }

            // Cost uses the drawn power, not the delivered power: 9.06 h × 3.68 kW ≈ 33.3 kWh,
            // times kwhPrice. A negative result, for example from a negative price, is clamped to
            // zero.
            info.Price = kwhPrice * info.Time.TotalHours * scaledPowerInput;

            if (info.Price < 0)
            {
                info.Price = 0;
            }

            return info;
        }
    }
}
