/*
 * Shared static rules for charging sessions: pricing, energy metering, limit setting and the
 * periodic checks that stop a session or move it to idle. Static defaults come from
 * SetDefaultValues and are read later by IsCurrentLow and VerifyLowCurrent, so they should be set
 * before any check runs. SetChargingLimits fills the Max* fields of a session.
 * CalculateEnergyConsumed is then fed each new reading, and the Verify methods compare the session
 * against those limits through the caller's stopSession and startIdleSession callbacks. The
 * two-run checks keep their memory in ref variables owned by the caller, which must pass the same
 * variables on every run.
 */
using System;

namespace Norrivio.Chargers.BackendCommon
{
    public class ChargingCommon
    {
        /// <summary>
        /// Bounds that SetChargingLimits clamps into: times in seconds, energy in kWh, battery in
        /// percent. An affordable value below a minimum makes the whole setup fail.
        /// </summary>
        public static readonly long MinReservationTime = 60;
        public static readonly long MaxReservationTime = 3600;
        public static readonly long MinChargeTime = 60;
        public static readonly long MaxChargeTime = 54000;
        public static readonly double MinEnergyConsumed = 1;
        public static readonly double MaxEnergyConsumed = 100;
        public static readonly double MaxBatteryPercentage = 100;
        public static readonly long DisabledTariffId = -1;
        public static readonly double CommissionForAccountPayment = 0.03;
        /// <summary>
        /// Captured once, when the class is first initialized. The Verify methods measure the
        /// HeartbeatFreezeTime window from this moment.
        /// </summary>
        public static readonly long StartTime = Epochtime.ToEpochtime(DateTime.Now);
        public static readonly int WatchdogThreadSleep = 60000;
        /// <summary>
        /// Evaluates to 0.015 * 60000 / 3600000 = 0.00025. VerifyNoEnergyConsumption treats growth
        /// below this between two runs as no consumption.
        /// </summary>
        public static readonly double MinEnergyConsumption = 0.015 * WatchdogThreadSleep / 3600000;
        /// <summary>
        /// Seconds after StartTime during which VerifyNoEnergyConsumption does not stop a session.
        /// </summary>
        public static readonly int HeartbeatFreezeTime = 300;

        /// <summary>
        /// Tolerances for VerifyChargingLimits: a session counts as at its limit when it is within
        /// 15 s, 0.02 kWh or 0.9 percent of it.
        /// </summary>
        private static readonly long DeviationChargeTime = 15;
        private static readonly double DeviationEnergyConsumed = 0.02;
        private static readonly double DeviationBatteryPercentage = 0.9;

        /// <summary>
        /// Runtime defaults filled by SetDefaultValues. Until then they hold 0 or false, so a port
        /// without its own lower current limit would compare against 0.
        /// </summary>
        public static double DefaultLowerCurrentLimit { get; set; }
        public static int DefaultIdleDelay { get; set; }
        public static bool DetectingIdleAtFirstCheckpoint { get; set; }
        public static int IdleTimeToNotification { get; set; } = 0;
        public static string LogPath { get; set; }

        public static void SetDefaultValues(ChargingCommonSection defaultParams)
        {
            DefaultLowerCurrentLimit = defaultParams.DefaultLowerCurrentLimit;
            DefaultIdleDelay = defaultParams.DefaultIdleDelay;
            DetectingIdleAtFirstCheckpoint = defaultParams.DetectingIdleAtFirstCheckpoint;
            IdleTimeToNotification = defaultParams.IdleTimeToNotification;
        }

        /// <summary>
        /// Adds a time-based reservation cost to a charging cost and rounds to hundredths. A tariff
        /// that is null, not marked as requiring payment, or priced at 0.00001 or less adds
        /// nothing.
        /// </summary>
        public static double GetPaymentAmount(string paymentService, TariffData reservationTariff, long? reservationTime, TariffData tariff, long? chargeTime, double? energyConsumed)
        {
            double paymentAmount = 0;

            // The reservation part is charged only for PerHour or PerMinute. Any other price type
            // leaves it at 0. Example: 6 per hour for 1800 s gives 6 * 1800 / 3600 = 3.
            if (reservationTariff is TariffData && reservationTariff.PaymentReqired == true && reservationTime != null)
            {
                if (reservationTariff.Price != null && reservationTariff.Price > 0.00001)
                {
                    if (reservationTariff.PriceType == PriceTypeEnum.PerHour.ToString())
                    {
                        paymentAmount = (double)reservationTariff.Price * (long)reservationTime / 3600;
                    }
                    else if (reservationTariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                    {
                        paymentAmount = (double)reservationTariff.Price * (long)reservationTime / 60;
                    }
                }
            }

            // Any charging price type other than PerHour or PerMinute is billed per energy unit:
            // price times energyConsumed. A missing chargeTime or energyConsumed for the chosen
            // type adds nothing.
            if (tariff is TariffData && tariff.PaymentReqired == true)
            {
                if (tariff.PriceType == PriceTypeEnum.PerHour.ToString())
                {
                    if (tariff.Price != null && chargeTime != null)
                    {
                        if (tariff.Price > 0.00001)
                        {
                            paymentAmount += (double)tariff.Price * (long)chargeTime / 3600;
                        }
                    }
                }
                else if (tariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                {
                    if (tariff.Price != null && chargeTime != null)
                    {
                        if (tariff.Price > 0.00001)
                        {
                            paymentAmount += (double)tariff.Price * (long)chargeTime / 60;
                        }
                    }
                }
                else
                {
                    if (tariff.Price != null && energyConsumed != null)
                    {
                        if (tariff.Price > 0.00001)
                        {
                            paymentAmount += (double)tariff.Price * (double)energyConsumed;
                        }
                    }
                }
            }

            // The 0.00001 is taken off before rounding to cents, so a value at an exact half cent
            // tends to round down. For example 1.005 becomes 100.499 cents, which rounds to 100,
            // giving 1.00.
            return Math.Round((paymentAmount - 0.00001) * 100) / 100;
        }

        /// <summary>
        /// Same time-based rule as the reservation part of GetPaymentAmount, applied to idle time.
        /// An idle tariff with any other price type costs 0.
        /// </summary>
        public static double GetIdlePaymentAmount(TariffData idleTariff, long? idleTime)
        {
            double paymentAmount = 0;

            if (idleTariff is TariffData && idleTariff.PaymentReqired == true && idleTime != null)
            {
                if (idleTariff.Price != null && idleTariff.Price > 0.00001)
                {
                    if (idleTariff.PriceType == PriceTypeEnum.PerHour.ToString())
                    {
                        paymentAmount = (double)idleTariff.Price * (long)idleTime / 3600;
                    }
                    else if (idleTariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                    {
                        paymentAmount = (double)idleTariff.Price * (long)idleTime / 60;
                    }
                }
            }

            return Math.Round((paymentAmount - 0.00001) * 100) / 100;
        }

        /// <summary>
        /// Stores the latest electrical readings on the session and advances EnergyConsumed.
        /// Missing power, current and voltage are rebuilt from the other readings. Energy comes
        /// from the meter when the meter reading is usable, and otherwise from power multiplied by
        /// the seconds elapsed since the previous call. Every call ends by stamping
        /// LastValueDateEpochtime with now, so the first call only sets the baseline time.
        /// </summary>
        public static void CalculateEnergyConsumed(long now, ChargingSessionData chargingSession,
            double? voltage, double? current,
            double? voltagePhase1, double? currentPhase1,
            double? voltagePhase2, double? currentPhase2,
            double? voltagePhase3, double? currentPhase3,
            double? power, double? energyMeter)
        {
            // last value for watchdog
            double? lastEnergyConsumed = chargingSession.EnergyConsumed;
            // update voltage/current/power
            chargingSession.Voltage = voltage;
            chargingSession.Current = current;
            // Missing phase currents are stored as 0 rather than null.
            chargingSession.CurrentPhase1 = currentPhase1 ?? 0;
            chargingSession.CurrentPhase2 = currentPhase2 ?? 0;
            chargingSession.CurrentPhase3 = currentPhase3 ?? 0;
            chargingSession.Power = power;
            // if power is no value, try to calculate from voltage/current
            if (chargingSession.Power == null || chargingSession.Power < 0.001)
            {
                // Volts times amps gives watts. The factor 0.001 turns that into kW, which the
                // energy step below expects.
                chargingSession.Power = (voltage ?? 0) * (current ?? 0) * 0.001;
                // if power is still no value, try to calculate from phase voltages/currents
                if (chargingSession.Power < 0.001)
                {
                    chargingSession.Power = ((voltagePhase1 ?? 0) * (currentPhase1 ?? 0) + (voltagePhase2 ?? 0) * (currentPhase2 ?? 0) + (voltagePhase3 ?? 0) * (currentPhase3 ?? 0)) * 0.001;
                }
            }
            // if current is no value, try to calculate from phase currents
            if (chargingSession.Current == null || chargingSession.Current < 0.001)
            {
                // Total current is the sum of the phase currents when no usable total was given.
                chargingSession.Current = (currentPhase1 ?? 0) + (currentPhase2 ?? 0) + (currentPhase3 ?? 0);
            }
            // if voltage is no value, try to calculate from phase voltages or power/current
            if (chargingSession.Voltage == null || chargingSession.Voltage < 0.001)
            {
                // A lone first-phase voltage is taken as is. Otherwise voltage is backed out as
                // P*1000/I; for example 11 kW at 48 A gives about 229.2 V. It is 0 when current is
                // near zero, which avoids dividing by it.
                if (voltagePhase1 != null && voltagePhase1 > 0.001 && (voltagePhase2 == null || voltagePhase2 < 0.001))
                {
                    chargingSession.Voltage = voltagePhase1;
                }
                else
                {
                    chargingSession.Voltage = chargingSession.Current < 0.001 ? 0 : chargingSession.Power * 1000 / chargingSession.Current;
                }
            }
            // initialize the energy meter start value if necessary
            if (chargingSession.EnergyMeterStart == null)
            {
                chargingSession.EnergyMeterStart = 0;
            }
            // initialize the energy consumed value if necessary
            if (chargingSession.EnergyConsumed == null)
            {
                chargingSession.EnergyConsumed = 0;
            }
            // if we have an energy meter value and it is greater than the start value, we can calculate with it
            if (energyMeter != null && energyMeter > chargingSession.EnergyMeterStart && energyMeter - chargingSession.EnergyMeterStart >= chargingSession.EnergyConsumed)
            {
                // The meter is used only when its reading is above the start value and would not
                // lower the energy already counted. Otherwise the power-based estimate is used, so
                // EnergyConsumed does not go backwards on a meter reading. The power estimate
                // multiplies kW by seconds and by 1/3600. For example, 11 kW over 60 s adds about
                // 0.1833 kWh.
                chargingSession.EnergyConsumed = (double)energyMeter - chargingSession.EnergyMeterStart;
            }
            // otherwise calculate by using the power
            else if (chargingSession.LastValueDateEpochtime != null)
            {
                // calculate the difference from the last update time
                double timeDiff = (double)(now - chargingSession.LastValueDateEpochtime);
                // and calculate the consumption in kWh (kW * s * 0.000277777777777777)
                chargingSession.EnergyConsumed = chargingSession.EnergyConsumed + (double)(timeDiff * chargingSession.Power * 0.000277777777777777);
            }
            // check the boundaries of the consumption values
            if (chargingSession.EnergyConsumed < 0)
            {
                // A negative result, for example from a negative power reading, is clamped to 0.
                chargingSession.EnergyConsumed = 0;
            }
            // update the consumption per second
            if (chargingSession.LastValueDateEpochtime != null && lastEnergyConsumed != null && chargingSession.EnergyConsumed != null)
            {
                // The rate is the energy gained since the previous call divided by the elapsed
                // seconds. It is skipped on the first call, because lastEnergyConsumed was read
                // before the null reset above. It is also skipped when time did not advance or
                // energy fell.
                long lastDiff = (now - (long)chargingSession.LastValueDateEpochtime);
                double lastValueDiff = (double)chargingSession.EnergyConsumed - (double)lastEnergyConsumed;
                if (lastDiff > 0 && lastValueDiff >= 0)
                {
                    chargingSession.LastEnergyConsumedPerSecond = lastValueDiff / lastDiff;
                }
            }
            // update the last value date
            chargingSession.LastValueDateEpochtime = now;
        }

        /// <summary>
        /// Fills MaxReservationTime, MaxChargeTime, MaxEnergyConsumed and MaxBatteryPercentage from
        /// the requested values, the tariffs and the amount paid. Paid parts are capped by what
        /// paymentAmount covers. Unpaid parts are clamped to the static bounds or given the
        /// maximum. It returns false, with the three limits zeroed, when the payment cannot cover a
        /// minimum. It also returns false when all three limits end up zero.
        /// </summary>
        public static bool SetChargingLimits(ChargingSessionData chargingSession, TariffData reservationTariff, TariffData tariff, double paymentAmount)
        {
            bool dependOnReservation = false;

            // initialize
            if (chargingSession.MaxReservationTime == null)
            {
                // Null limits become 0, meaning none requested. A null battery limit becomes 100
                // percent.
                chargingSession.MaxReservationTime = 0;
            }
            if (chargingSession.MaxChargeTime == null)
            {
                chargingSession.MaxChargeTime = 0;
            }
            if (chargingSession.MaxEnergyConsumed == null)
            {
                chargingSession.MaxEnergyConsumed = 0;
            }
            if (chargingSession.MaxBatteryPercentage == null)
            {
                chargingSession.MaxBatteryPercentage = MaxBatteryPercentage;
            }

            if (chargingSession.MaxReservationTime > 0)
            {
                // A requested reservation marks the session as reservation-based. Charge limits
                // are then computed only if they were also requested.
                dependOnReservation = true;

                // A null Price makes the lifted comparison false, so such a tariff falls to the
                // unpaid branch below.
                if (reservationTariff is TariffData && reservationTariff.PaymentReqired == true && reservationTariff is TariffData && reservationTariff.Price > 0.00001)
                {
                    if (reservationTariff.PriceType == PriceTypeEnum.PerHour.ToString() || reservationTariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                    {
                        if (paymentAmount > 0.00001)
                        {
                            double maxReservationTimeFromPayment = paymentAmount * (reservationTariff.PriceType == PriceTypeEnum.PerHour.ToString() ? 3600 : 60);
                            // Affordable seconds are payment times seconds per price unit, divided
                            // by price and floored. For example, 5 paid at 6 per hour gives 5 *
                            // 3600 / 6 = 3000 s. A request of 1800 s is kept, and its cost of 3 is
                            // subtracted, leaving 2 for charging.
                            long maxReservationTimeFromPayment2 = Convert.ToInt64(Math.Floor(maxReservationTimeFromPayment / (double)reservationTariff.Price));
                            long maxReservationTime = maxReservationTimeFromPayment2;

                            if (maxReservationTime > MaxReservationTime)
                            {
                                maxReservationTime = MaxReservationTime;
                            }
                            // If the payment covers less than 60 s of reservation, the whole setup
                            // fails.
                            if (maxReservationTime < MinReservationTime)
                            {
                                chargingSession.MaxReservationTime = 0;
                                chargingSession.MaxChargeTime = 0;
                                chargingSession.MaxEnergyConsumed = 0;
                                return false;
                            }
                            if (chargingSession.MaxReservationTime > maxReservationTime)
                            {
                                chargingSession.MaxReservationTime = maxReservationTime;
                            }
                            // recalculate the payment by paying the reservation time
                            paymentAmount = paymentAmount - ((long)chargingSession.MaxReservationTime * (double)reservationTariff.Price / (reservationTariff.PriceType == PriceTypeEnum.PerHour.ToString() ? 3600 : 60));
                        }
                        else
                        {
                            // A paid reservation with nothing paid gets no reservation time.
                            chargingSession.MaxReservationTime = 0;
                        }
                    }
                }
                else
                {
                    // An unpaid reservation is clamped to 60 to 3600 s. A priced reservation whose
                    // type is neither PerHour nor PerMinute skips both branches, keeping the
                    // request and the full payment.
                    if (chargingSession.MaxReservationTime > MaxReservationTime)
                    {
                        chargingSession.MaxReservationTime = MaxReservationTime;
                    }
                    if (chargingSession.MaxReservationTime < MinReservationTime)
                    {
                        chargingSession.MaxReservationTime = MinReservationTime;
                    }
                }
            }

            // A reservation-only request, with no charge or energy limit, skips this block and
            // keeps zero charge limits.
            if ((chargingSession.MaxChargeTime > 0 || chargingSession.MaxEnergyConsumed > 0) || !dependOnReservation)
            {
                // As with the reservation, a null tariff Price falls to the unpaid branch.
                if (tariff is TariffData && tariff.PaymentReqired == true && tariff.Price > 0.00001)
                {
                    if (paymentAmount > 0.00001)
                    {
                        if (tariff.PriceType == PriceTypeEnum.PerHour.ToString() || tariff.PriceType == PriceTypeEnum.PerMinute.ToString())
                        {
                            double maxChargeTimeFromPayment = paymentAmount * (tariff.PriceType == PriceTypeEnum.PerHour.ToString() ? 3600 : 60);
                            // For time-based tariffs, paid charge time is floor(payment * 3600 /
                            // price) seconds for PerHour, or payment * 60 for PerMinute, capped at
                            // 54000. Less than 60 s fails the whole setup.
                            long maxChargeTimeFromPayment2 = Convert.ToInt64(Math.Floor(maxChargeTimeFromPayment / (double)tariff.Price));
                            long maxChargeTime = maxChargeTimeFromPayment2;

                            if (maxChargeTime > MaxChargeTime)
                            {
                                maxChargeTime = MaxChargeTime;
                            }
                            if (maxChargeTime < MinChargeTime)
                            {
                                chargingSession.MaxReservationTime = 0;
                                chargingSession.MaxChargeTime = 0;
                                chargingSession.MaxEnergyConsumed = 0;
                                return false;
                            }
                            // A zero MaxChargeTime means none was requested, so it takes the
                            // affordable time. A larger request is cut down to it.
                            if (chargingSession.MaxChargeTime > maxChargeTime || chargingSession.MaxChargeTime <= 0)
                            {
                                chargingSession.MaxChargeTime = maxChargeTime;
                            }

                            // Time-based billing does not limit energy, so an energy request is
                            // only clamped to 1 to 100 kWh, and an absent one gets 100.
                            if (chargingSession.MaxEnergyConsumed > 0.00001)
                            {
                                if (chargingSession.MaxEnergyConsumed > MaxEnergyConsumed)
                                {
                                    chargingSession.MaxEnergyConsumed = MaxEnergyConsumed;
                                }
                                if (chargingSession.MaxEnergyConsumed < MinEnergyConsumed)
                                {
                                    chargingSession.MaxEnergyConsumed = MinEnergyConsumed;
                                }
                            }
                            else
                            {
                                chargingSession.MaxEnergyConsumed = MaxEnergyConsumed;
                            }
                        }
                        else
                        {
                            // Affordable kWh are floored to three decimals. The 1e-9 keeps a
                            // quotient such as 24.9999999 from flooring one step low. For example,
                            // 10 paid at 0.4 per kWh gives 25.000 kWh, which is then capped at
                            // 100. Under 1 kWh fails the setup.
                            double maxEnergyConsumedFromPayment = Math.Floor(paymentAmount * 1000 / (double)tariff.Price + 0.000000001) / 1000;

                            if (maxEnergyConsumedFromPayment > MaxEnergyConsumed)
                            {
                                maxEnergyConsumedFromPayment = MaxEnergyConsumed;
                            }
                            if (maxEnergyConsumedFromPayment < MinEnergyConsumed)
                            {
                                chargingSession.MaxReservationTime = 0;
                                chargingSession.MaxChargeTime = 0;
                                chargingSession.MaxEnergyConsumed = 0;
                                return false;
                            }
                            if (chargingSession.MaxEnergyConsumed > maxEnergyConsumedFromPayment || chargingSession.MaxEnergyConsumed < 0.00001)
                            {
                                chargingSession.MaxEnergyConsumed = maxEnergyConsumedFromPayment;
                            }

                            // Energy billing does not limit time, so a requested charge time is
                            // clamped to 60 to 54000 s, and an absent one gets 54000.
                            if (chargingSession.MaxChargeTime > 0)
                            {
                                if (chargingSession.MaxChargeTime > MaxChargeTime)
                                {
                                    chargingSession.MaxChargeTime = MaxChargeTime;
                                }
                                if (chargingSession.MaxChargeTime < MinChargeTime)
                                {
                                    chargingSession.MaxChargeTime = MinChargeTime;
                                }
                            }
                            else
                            {
                                chargingSession.MaxChargeTime = MaxChargeTime;
                            }
                        }
                    }
                    else
                    {
                        // A paid tariff with nothing left to spend, for example after the
                        // reservation took it all, gets no charge limits.
                        chargingSession.MaxChargeTime = 0;
                        chargingSession.MaxEnergyConsumed = 0;
                    }
                }
                else
                {
                    // Free charging: requested limits are clamped to the static bounds, and absent
                    // ones get the maxima.
                    if (chargingSession.MaxChargeTime > 0)
                    {
                        if (chargingSession.MaxChargeTime > MaxChargeTime)
                        {
                            chargingSession.MaxChargeTime = MaxChargeTime;
                        }
                        if (chargingSession.MaxChargeTime < MinChargeTime)
                        {
                            chargingSession.MaxChargeTime = MinChargeTime;
                        }
                    }
                    else
                    {
                        chargingSession.MaxChargeTime = MaxChargeTime;
                    }
                    if (chargingSession.MaxEnergyConsumed > 0)
                    {
                        if (chargingSession.MaxEnergyConsumed > MaxEnergyConsumed)
                        {
                            chargingSession.MaxEnergyConsumed = MaxEnergyConsumed;
                        }
                        if (chargingSession.MaxEnergyConsumed < MinEnergyConsumed)
                        {
                            chargingSession.MaxEnergyConsumed = MinEnergyConsumed;
                        }
                    }
                    else
                    {
                        chargingSession.MaxEnergyConsumed = MaxEnergyConsumed;
                    }
                }
            }

            // check limits
            if (chargingSession.MaxReservationTime <= 0)
            {
                // Setup fails only when no reservation, no charge time and no energy limit remain.
                if (chargingSession.MaxChargeTime <= 0)
                {
                    if (chargingSession.MaxEnergyConsumed < 0.00001)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Stops the session when the first of the energy, battery or charge-time limits is reached
        /// within its tolerance. Only one stop is raised per call. Before stopping, it snaps the
        /// measured value up to the limit. When MaxChargeTime is not positive, the reported reason
        /// is Full instead of the specific limit. A null value on either side of a comparison makes
        /// that check false.
        /// </summary>
        public static void VerifyChargingLimits(ChargingSessionData chargingSession, Action<ChargingSessionData, StopReasonEnum> stopSession)
        {
            // Example: a 20 kWh limit with 19.99 consumed gives 19.99 + 0.02 >= 20, so
            // EnergyConsumed is set to 20 and the session stops.
            if ((chargingSession.EnergyConsumed + DeviationEnergyConsumed + 0.00001) >= chargingSession.MaxEnergyConsumed)
            {
                if (chargingSession.EnergyConsumed < chargingSession.MaxEnergyConsumed)
                {
                    chargingSession.EnergyConsumed = chargingSession.MaxEnergyConsumed;
                }

                stopSession(chargingSession, chargingSession.MaxChargeTime > 0 ? StopReasonEnum.MaxEnergyConsumed : StopReasonEnum.Full);
            }
            else if ((chargingSession.BatteryPercentage + 0.00001) >= chargingSession.MaxBatteryPercentage)
            {
                // The battery value is set to the limit only when it is less than 0.9 above it. A
                // larger overshoot is kept as reported.
                if (chargingSession.BatteryPercentage < chargingSession.MaxBatteryPercentage + DeviationBatteryPercentage)
                {
                    chargingSession.BatteryPercentage = chargingSession.MaxBatteryPercentage;
                }

                stopSession(chargingSession, chargingSession.MaxChargeTime > 0 ? StopReasonEnum.MaxBatteryPercentage : StopReasonEnum.Full);
            }
            else if ((chargingSession.ChargeTime + DeviationChargeTime) >= chargingSession.MaxChargeTime)
            {
                // Example: limit 3600 s and 3590 s charged gives 3590 + 15 >= 3600, so ChargeTime
                // becomes 3600 and the session stops.
                if (chargingSession.ChargeTime < chargingSession.MaxChargeTime)
                {
                    chargingSession.ChargeTime = chargingSession.MaxChargeTime;
                }

                stopSession(chargingSession, chargingSession.MaxChargeTime > 0 ? StopReasonEnum.MaxChargeTime : StopReasonEnum.Full);
            }
        }

        /// <summary>
        /// Called once per heartbeat run. It stops the session after two consecutive runs in which
        /// EnergyConsumed grew by less than MinEnergyConsumption from the last good baseline. The
        /// caller keeps the baseline and the flag in its ref variables between runs.
        /// </summary>
        public static void VerifyNoEnergyConsumption(long now, ChargingSessionData chargingSession, bool ignoreNoEnergyConsumption, ref double lastEnergyConsumed, ref bool lastNoEnergyConsumption, Action<ChargingSessionData, StopReasonEnum> stopSession)
        {
            // True during the first HeartbeatFreezeTime seconds after StartTime. In that window a
            // second low run sets the flag but does not stop the session.
            bool heartbeatFrozen = StartTime > now - HeartbeatFreezeTime;
            // The baseline is not moved while growth stays low, so small gains add up against the
            // same starting point. A null EnergyConsumed makes this comparison false and resets
            // the baseline to 0.
            if (chargingSession.EnergyConsumed - lastEnergyConsumed < MinEnergyConsumption && !ignoreNoEnergyConsumption)
            {
                // stop after two HB runs
                if (lastNoEnergyConsumption && !heartbeatFrozen)
                {
                    stopSession(chargingSession, StopReasonEnum.NoEnergyConsumption);
                }
                lastNoEnergyConsumption = true;
            }
            else
            {
                // Enough growth makes the current value the new baseline and clears the flag, so
                // the two-run count starts over.
                lastEnergyConsumed = chargingSession.EnergyConsumed.GetValueOrDefault();
                lastNoEnergyConsumption = false;
            }
        }

        /// <summary>
        /// Same two-run pattern as VerifyNoEnergyConsumption, but driven by IsCurrentLow. On the
        /// second consecutive low run, a port with an idle tariff starts an idle session and other
        /// ports are stopped. No action is taken while the session's idle state is already delayed
        /// or started.
        /// </summary>
        public static void VerifyLowCurrent(long now, ChargingSessionData chargingSession, bool ignoreLowCurrent, ref double lastEnergyConsumed, ref bool lastNoEnergyConsumption, Action<ChargingSessionData, int, string> startIdleSession, Action<ChargingSessionData, StopReasonEnum> stopSession)
        {
            bool heartbeatFrozen = StartTime > now - HeartbeatFreezeTime;
            // Port is read without a null check here, so the session must carry a port for this
            // method.
            bool hasIdlePrice = chargingSession.Port.IdleTariffId.HasValue;
            heartbeatFrozen = false;

            if (IsCurrentLow(chargingSession) && !ignoreLowCurrent)
            {
                // stop after two HB runs
                if (lastNoEnergyConsumption && !heartbeatFrozen && !chargingSession.IsIdleDelayedOrStarted)
                {
                    // stop the charging session
                    if (hasIdlePrice)
                    {
                        // The idle delay comes from the port, or from DefaultIdleDelay when the
                        // port gives none.
                        int idleDelay = chargingSession.Port?.IdleDelay ?? DefaultIdleDelay;
                        // start idle session
                        startIdleSession(chargingSession, idleDelay, IdleReasonEnum.LowCurrent.ToString());
                    }
                    else
                    {
                        stopSession(chargingSession, StopReasonEnum.NoEnergyConsumption);
                    }
                }
                // The flag stays set while the current stays low. Repeated calls therefore keep
                // trying the action until the idle state flag on the session is set.
                lastNoEnergyConsumption = true;
            }
            else
            {
                lastEnergyConsumed = chargingSession.Current.GetValueOrDefault();
                lastNoEnergyConsumption = false;
            }
        }

        public static bool IsCurrentLow(ChargingSessionData chargingSession)
        {
            // The port's own limit is used when present, otherwise DefaultLowerCurrentLimit. A
            // current equal to the limit counts as low, and a null Current does not.
            double lowerCurrentLimit = chargingSession.Port?.LowerCurrentLimit ?? DefaultLowerCurrentLimit;
            return (chargingSession.Current <= lowerCurrentLimit);
        }
    }
}
