/*
 * Turns a charging or reservation session record, inherited from ChargingSessionData, into display
 * strings, colors, flags and sort keys for the app's views. A session counts as a reservation
 * whenever ReservationTime is above zero. Most properties use that test, directly or through
 * SessionType and Mode, to choose between the reservation fields and the charging fields.
 * Durations are shown as total hours followed by minutes and seconds, and amounts with two
 * decimals in the invariant culture. Enum names from the backend are parsed and translated into
 * the language stored in the app properties, and several text properties report parse failures to
 * App Center Crashes and show empty text instead of throwing. Apart from IsStarted, every value is
 * recomputed on each read from the inherited fields, so no member needs to be called before
 * another.
 */
using System;
using System.Globalization;
using LanreDex.Helpers;
using LanreDex.Res;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using FrontendCommon = Norrivio.Chargers.FrontendCommon;

namespace LanreDex.Models
{
    /// <summary>
    /// Adds read-only display members to ChargingSessionData; IsStarted is the only member here
    /// with a setter.
    /// </summary>
    public class ChargingSession : ChargingSessionData
    {
        /// <summary>
        /// ReservationTime must be non-null and above zero to count as a reservation; null, zero or
        /// negative gives Charging even when reservation dates are set.
        /// </summary>
        public SessionTypeEnum SessionType => ReservationTime != null && ReservationTime > 0 ? SessionTypeEnum.Reservation : SessionTypeEnum.Charging;

        public string SessionTypeStr => SessionType == SessionTypeEnum.Reservation ? ReportsResource.Reservation : ReportsResource.Charging;

        public string StationNameStr { get {  return Station?.Name; } }

        public string NetworkNameStr { get { return Station?.NetworkName; } }

        /// <summary>
        /// Builds a two-part summary, "first part / price". For a reservation the first part is
        /// ReservationTime as hours:minutes:seconds and the price follows ReservationTariff. For
        /// charging the first part is EnergyConsumed with the kWh label and the price follows
        /// Tariff.
        /// </summary>
        public string KwtAndPrice
        {
            get
            {
                string kwt = string.Empty;

                string timEPriceString = string.Empty;
                if (Tariff.PaymentReqired == null)
                    kwt = CurrencyStr;

                if (ReservationTime != null && ReservationTime > 0)
                {
                    // A paid price is PaymentAmount with group separators and two decimals, then
                    // the currency text, so 1234.5 becomes "1,234.50" plus the currency; an unpaid
                    // tariff shows the Free label. PaymentAmount must have a value whenever
                    // payment is required.
                    kwt = ReservationTariff.PaymentReqired.Value ? ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr : ChargingResource.Free;
                    // Hours come from TotalHours and minutes and seconds from the TimeSpan, so
                    // 3725 seconds gives "01" plus ":02:05", which reads "01:02:05".
                    timEPriceString = ((int)TimeSpan.FromSeconds((double)(ReservationTime < 0 ? 0 : ReservationTime)).TotalHours).ToString("D2") + TimeSpan.FromSeconds((double)(ReservationTime < 0 ? 0 : ReservationTime)).ToString(@"\:mm\:ss");
                    return timEPriceString + " / " + kwt;
                }

                kwt = Tariff.PaymentReqired.Value ? ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr : ChargingResource.Free;
                // With no energy reading the first part is empty and the result starts with " / ";
                // 2.5 kWh paid at 45 reads "2.50 kWh / 45.00" plus the currency.
                timEPriceString = EnergyConsumed.HasValue ? EnergyConsumed.Value.ToString("f2", CultureInfo.InvariantCulture) + " " + ChargingResource.kWh : string.Empty;
                return timEPriceString + " / " + kwt;
            }
        }
        /// <summary>
        /// Uses the same ReservationTime test as SessionType: one fixed color for reservations and
        /// another for everything else.
        /// </summary>
        public Color ColorCharged
        {
            get
            {
                if (ReservationTime != null && ReservationTime > 0)
                    return Color.FromHex("#ce97f7");
                return Color.FromHex("#41A250");
            }
        }

        /// <summary>
        /// Joins station name and network with one space; a null part leaves only the other part
        /// next to a stray space.
        /// </summary>
        public string StationAndNetworkStr => StationNameStr + " " + NetworkNameStr;



        public string PortNameStr { get { return Port?.Name; } }

        public string IdStr => Id.ToString();

        /// <summary>
        /// Unlike the other station members, this reads Station directly, so Station must be set.
        /// </summary>
        public long IdStation => Station.Id;
        /// <summary>
        /// An empty FrontEnd skips parsing. Otherwise ParseEnum falls back to null for a name it
        /// cannot match, and the null-conditional turns that into empty text. Any exception thrown
        /// while parsing or translating is sent to App Center and also yields empty text.
        /// </summary>
        public string FrontEndStr
        {
            get
            {
                string Value = string.Empty;
                if (String.IsNullOrEmpty(FrontEnd))
                {
                    return string.Empty;
                }
                try
                {
                    Value = App.ParseEnum<FrontEndEnum>(FrontEnd, null)?.GetTranslation(Language) ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Value = string.Empty;
                }
                return Value;
            }
        }
        /// <summary>
        /// True only when FrontEnd parses to TouchScreen.
        /// </summary>
        public bool RFIDImageVisible
        {
            get
            {
                var fe = App.ParseEnum<FrontEndEnum>(FrontEnd, null);
                if (fe == FrontEndEnum.TouchScreen) return true;
                return false;
            }
        }


        public string StartTimeStr
        {
            get
            {
                // The start date follows SessionType: charge start for charging, reservation start
                // for a reservation. When that date is missing, the not-started text is shown.
                var date = SessionType == SessionTypeEnum.Charging ? ChargeStartDate : ReservationStartDate;
                if (date != null)
                {
                    return date?.ToString("dd.MM.yy HH:mm");
                }
                return Resource.TextNotStarted;
            }

        }
        /// <summary>
        /// A zero percentage is treated like a missing one and shown as a dash.
        /// </summary>
        public string BatteryPercentageStr
        {
            get
            {
                if (BatteryPercentage == null || BatteryPercentage == 0)
                    return "-";
                return BatteryPercentage.ToString() + " %";
            }
        }
        public string BatteryPercentageStrWithStartValue
        {
            get
            {

                if (BatteryPercentage == null || BatteryPercentage == 0)
                    return "-";
                // With a start value the range reads like "20 % - 80 %". The end value must be
                // non-zero for anything but the dash to appear.
                if(StartBatteryPercentage != null)
                    return StartBatteryPercentage.ToString() +  " % - " + BatteryPercentage.ToString() + " %";

                return BatteryPercentage.ToString() + " %";
            }
        }
        /// <summary>
        /// Uses the same date choice and not-started fallback as StartTimeStr, but shows the date
        /// only.
        /// </summary>
        public string StartDateStr
        {
            get
            {
                var date = SessionType == SessionTypeEnum.Charging ? ChargeStartDate : ReservationStartDate;
                if (date != null)
                {
                    return date?.ToString("dd.MM.yy");
                }
                return Resource.TextNotStarted;
            }
        }
        public string StationAddressStr => Station?.Address;


        public string StationTownStr => Station?.Town;

        /// <summary>
        /// Station must be set. With no country the whole address is empty, even when town and
        /// address exist. If the country does not parse as CountryEnum, the error is tracked and
        /// the result still keeps town and address after a leading ", ".
        /// </summary>
        public string StationFullAdressStr
        {
            get
            {
                string Value = string.Empty;
                if (String.IsNullOrEmpty(Station.Country))
                {
                    return string.Empty;
                }
                try
                {
                    Value = ((CountryEnum)Enum.Parse(typeof(CountryEnum), Station.Country)).GetTranslation(Language);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Value = string.Empty;
                }
                return $"{Value}, {Station?.Town}, {Station?.Address}";

            }


        }
        public string StationTownAdressStr => $"{Station?.Town}, {Station?.Address}";

        /// <summary>
        /// Describes the end of the session using charge or reservation dates per SessionType. It
        /// returns a single space when the session has not started, the in-progress text (charging
        /// or reserved) while the stop date is missing, and otherwise the stop date and time.
        /// </summary>
        public string StopTimeStr
        {
            get
            {
                var start = SessionType == SessionTypeEnum.Charging ? ChargeStartDate : ReservationStartDate;
                var stop = SessionType == SessionTypeEnum.Charging ? ChargeStopDate : ReservationStopDate;
                if (start != null)
                {


                    if (stop == null)
                    {
                        return SessionType == SessionTypeEnum.Charging ? Resource.TextCharging_ : Resource.TextReserved_;
                    }
                    if (stop != null)
                    {
                        return stop?.ToString("dd.MM.yy HH:mm");
                    }
                    else
                    {
                        return null;
                    }
                }
                return " ";
            }

        }

        /// <summary>
        /// An Unknown port status overrides the session status with the server-communication
        /// message. This check, like the other Port.Status checks, needs Port to be set.
        /// </summary>
        public string StatusStr
        {
            get
            {
                if (Port.Status == PortStatusEnum.Unknown.ToString())
                {
                    return ChargingResource.CommunicationServer;
                }
                string Value = string.Empty;
                if (String.IsNullOrEmpty(Status))
                {
                    return string.Empty;
                }
                try
                {
                    // Enum.Parse throws for a name that is not in ChargingSessionStatusEnum, which
                    // lands in the catch. For ChargingUnblocked, the plug-cable prompt replaces
                    // the translation.
                    Value = ((ChargingSessionStatusEnum)Enum.Parse(typeof(ChargingSessionStatusEnum), Status)).GetTranslation(Language);
                    if (Status == ChargingSessionStatusEnum.ChargingUnblocked.ToString())
                        return ChargingResource.PlugCable;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Value = string.Empty;
                }
                return Value;
            }
        }
        public string KWHStr => ChargingResource.kWh;
        /// <summary>
        /// Returns a name string chosen from port and session status. An Unknown port wins first.
        /// After that, ReservationStarted, ChargingStarted and ChargingInterrupted each get their
        /// own name, and the other listed statuses share one name. A status that ParseEnum returns
        /// null for, or that is not listed, falls through to the last name.
        /// </summary>
        public string StatusCircle
        {
            get
            {
                if(Port.Status== PortStatusEnum.Unknown.ToString())
                {
                    return "EllipsegraySmall";
                }
                var status = App.ParseEnum<ChargingSessionStatusEnum>(Status, null);
                if (status != null)
                {
                    switch (status)
                    {
                        case ChargingSessionStatusEnum.SessionStart:
                            return "EO";
                        case ChargingSessionStatusEnum.PaymentHolded:
                            return "EO";
                        case ChargingSessionStatusEnum.ChargingUnblocked:
                            return "EO";
                        case ChargingSessionStatusEnum.ChargingStarted:
                            return "EB";
                        case ChargingSessionStatusEnum.ChargingInterrupted:
                            return "ER";
                        case ChargingSessionStatusEnum.ChargingStopped:
                            return "EO";
                        case ChargingSessionStatusEnum.PaymentProcess:
                            return "EO";
                        case ChargingSessionStatusEnum.ReservationStarted:
                            return "EP";
                        case ChargingSessionStatusEnum.SessionIdle:
                            return "EO";
                    }
                }
                return "EG";
            }


        }
        /// <summary>
        /// Follows the same parse, translate or empty pattern as StatusStr, applied to StopReason
        /// and without the port override.
        /// </summary>
        public string StopReasonStr
        {
            get
            {
                string Value = string.Empty;
                if (String.IsNullOrEmpty(StopReason))
                {
                    return string.Empty;
                }
                try
                {
                    Value = ((StopReasonEnum)Enum.Parse(typeof(StopReasonEnum), StopReason)).GetTranslation(Language);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Value = string.Empty;
                }
                return Value;
            }

        }
        /// <summary>
        /// An Unknown port shows a placeholder before ChargeTime is even checked; a missing
        /// ChargeTime gives empty text.
        /// </summary>
        public string PassedCurrentTimeStr
        {
            get
            {
                if (Port.Status == PortStatusEnum.Unknown.ToString())
                {
                    return "--:--";
                }
                if (ChargeTime == null)
                {
                    return string.Empty;
                }
                TimeSpan timeSpan = ChargeTime < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)ChargeTime);
                // Hours do not wrap at a day because they come from TotalHours: 100000 seconds
                // gives "27" plus ":46:40".
                return ((int)timeSpan.TotalHours).ToString("D2") + timeSpan.ToString(@"\:mm\:ss");
            }


        }
        /// <summary>
        /// Returns false when the port status is Reserved and true for every other status,
        /// including Unknown; Port must be set.
        /// </summary>
        public bool IsReserved
        {
            get
            {

                if (Port.Status == PortStatusEnum.Reserved.ToString())
                    return false;

                return true;
            }


        }
        /// <summary>
        /// A plain stored flag, kept apart from the inherited session data.
        /// </summary>
        public bool IsStarted { get; set; }
        /// <summary>
        /// Picks the live timer text by checking, in order, a Reserved port, an idle session, an
        /// Unknown port and then the charging mode. The first match decides, so an idle session
        /// shows its idle time even when the port is Unknown.
        /// </summary>
        public string PassedOrLessTimeStr
        {
            get
            {
                if (Port.Status == PortStatusEnum.Reserved.ToString())
                {
                    // The deadline is the reservation start plus MaxReservationTime seconds; a
                    // null start makes the whole sum null.
                    DateTime? StartDt = (ReservationStartDate + TimeSpan.FromSeconds((double)(MaxReservationTime))) ?? null;
                    var CurDate = DateTime.Now;
                    var dt = StartDt - CurDate;
                    // After the deadline the difference is negative, so its minute or second part
                    // drops below zero and empty text is returned; a null difference fails both
                    // tests too. Only minutes and seconds are printed, so 1 h 5 min left shows as
                    // "05:00".
                    if (dt?.Minutes >= 0 && dt?.Seconds >= 0)
                        return string.Format("{0:mm\\:ss}", dt);
                    else
                        return string.Empty;
                }

                if (Status == ChargingSessionStatusEnum.SessionIdle.ToString())
                {
                    DateTime? CurDate = DateTime.Now;
                    // Idle time so far runs from IdleStartDate to the local clock. The hh format
                    // shows only the hour part within a day, so a span of more than a day loses
                    // its days.
                    var dt = CurDate - IdleStartDate;
                    if (dt?.Minutes >= 0 && dt?.Seconds >= 0)
                        return dt?.ToString(@"hh\:mm\:ss");
                    else
                        return string.Empty;
                }

                if (Port.Status == PortStatusEnum.Unknown.ToString())
                {
                    return "--:--";
                }
                // Minute mode counts down through LeftTimeStr, while kilowatt and open charge
                // count up through PassedCurrentTimeStr, matching the label chosen by
                // PassOrLessTimeName.
                if (Mode == FrontendCommon.ChargingMode.Minute)
                    return LeftTimeStr;
                else
                    return PassedCurrentTimeStr;
            }


        }

        /// <summary>
        /// A reservation is always Minute. For charging, the mode is inferred from the limits: a
        /// MaxChargeTime of exactly 54000 together with a MaxEnergyConsumed of 100 gives
        /// OpenCharge. A MaxChargeTime of 54000 with any other energy limit gives Kilowatt. Every
        /// other combination, including null limits, gives Minute.
        /// </summary>
        public FrontendCommon.ChargingMode Mode
        {
            get
            {
                if (SessionType == SessionTypeEnum.Reservation)
                {
                    return FrontendCommon.ChargingMode.Minute;
                }
                else
                {
                    var mode = FrontendCommon.ChargingMode.Minute;
                    if (MaxChargeTime == 54000 && MaxEnergyConsumed == 100)
                    {
                        mode = FrontendCommon.ChargingMode.OpenCharge;
                    }
                    else if (MaxChargeTime == 54000)
                    {
                        mode = FrontendCommon.ChargingMode.Kilowatt;
                    }
                    return mode;
                }

            }
        }
        /// <summary>
        /// The trailing null is reached only for a mode outside the three handled cases.
        /// </summary>
        public string ChargeModeStr
        {
            get
            {
                switch (Mode)
                {
                    case FrontendCommon.ChargingMode.Kilowatt:
                        return Resource.TextChargeByKwh;
                    case FrontendCommon.ChargingMode.Minute:
                        return Resource.TextChargeByTime;
                    case FrontendCommon.ChargingMode.OpenCharge:
                        return Resource.TextOpenCharge;
                }

                return null;
            }
        }
        public string PlannedValueStr
        {
            get
            {
                // Kilowatt mode plans by energy. Minute mode plans by time, taking
                // MaxReservationTime for reservations and MaxChargeTime for charging. OpenCharge
                // falls through to empty text.
                switch (Mode)
                {
                    case FrontendCommon.ChargingMode.Kilowatt:
                        if (MaxEnergyConsumed != null)
                        {
                            return MaxEnergyConsumed.Value.ToString("f2", CultureInfo.InvariantCulture) + " " + ChargingResource.kWh;
                        }
                        return string.Empty;


                    case FrontendCommon.ChargingMode.Minute:

                        long? time = SessionType == SessionTypeEnum.Reservation ? MaxReservationTime : MaxChargeTime;
                        if (time == null)
                        {
                            return string.Empty;
                        }
                        TimeSpan timeSpan = time < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)time);
                        return ((int)timeSpan.TotalHours).ToString("D2") + timeSpan.ToString(@"\:mm\:ss");
                }
                return string.Empty;

            }
        }
        public string PlannedKwString
        {
            get
            {
                if (MaxEnergyConsumed != null)
                {
                    return MaxEnergyConsumed.Value.ToString("f2", CultureInfo.InvariantCulture);
                }
                return string.Empty;
            }
        }
        public string PassOrLessTimeName
        {
            get
            {
                if (Mode == FrontendCommon.ChargingMode.Minute)
                    return Resource.TextLeft + ":";
                else
                    return Resource.TextPassed + ":";
            }
        }

        /// <summary>
        /// Elapsed time comes from ChargeTime or ReservationTime according to SessionType, with
        /// negatives clamped to zero, in the same hours:minutes:seconds layout.
        /// </summary>
        public string PassedTimeStr
        {
            get
            {
                var seconds = SessionType == SessionTypeEnum.Charging ? ChargeTime : ReservationTime;
                if (seconds == null)
                    return string.Empty;
                TimeSpan timeSpan = seconds < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)seconds);
                return ((int)timeSpan.TotalHours).ToString("D2") + timeSpan.ToString(@"\:mm\:ss");
            }

        }
        /// <summary>
        /// Always reads ReservationTime, whatever the session type.
        /// </summary>
        public string PassedReservTimeStr
        {
            get
            {
                var seconds = ReservationTime;
                if (seconds == null)
                    return string.Empty;
                TimeSpan timeSpan = seconds < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)seconds);
                return ((int)timeSpan.TotalHours).ToString("D2") + timeSpan.ToString(@"\:mm\:ss");
            }

        }
        /// <summary>
        /// Formats IdleTime the same way, with negatives clamped to zero and null giving empty
        /// text.
        /// </summary>
        public string PassedTimeIdleStr
        {
            get
            {
                var seconds = IdleTime;
                if (seconds == null)
                    return string.Empty;
                TimeSpan t = seconds < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)seconds);
                return ((int)t.TotalHours).ToString("D2") + t.ToString(@"\:mm\:ss");
            }

        }
        /// <summary>
        /// Reads Tariff without a null check, unlike TariffStr further down.
        /// </summary>
        public string TariffSessionStr => Tariff.Description;

        /// <summary>
        /// Repeats the reservation test from SessionType, so reservations show the reservation
        /// tariff description.
        /// </summary>
        public string TariffReservOrChargSession
        {
            get
            {

                if (ReservationTime != null && ReservationTime > 0)
                    return ReservationTariff.Description;
               
                    return Tariff.Description;
            }
        }
        public string PassedTimeWithSignsStr
        {
            get
            {
                if (ChargeTime == null)
                    return string.Empty;
                TimeSpan t = ChargeTime < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)ChargeTime);
                // With hours shown, only the remaining minutes follow, so 90 minutes shows as "01 h 30 m".
                if ((int)t.TotalHours > 0)
                    return ((int)t.TotalHours).ToString("D2") + " " + Resource.Texth + " " + t.Minutes.ToString("D2") + " " + Resource.Textm;
                // Under an hour only whole minutes appear: 45 min 59 s shows as "45" plus the
                // minute label, and the seconds are dropped.
                return ((int)t.TotalMinutes).ToString("D2") + " " + Resource.Textm;
            }

        }
        /// <summary>
        /// Remaining time is the charge limit minus elapsed charge time, floored at zero. A limit
        /// of 3600 with 4000 elapsed gives "00:00:00", and 3600 with 1200 elapsed gives "00:40:00".
        /// </summary>
        public string LeftTimeStr
        {
            get
            {
                if (MaxChargeTime == null || ChargeTime == null)
                    return string.Empty;

                var seconds = MaxChargeTime.Value - ChargeTime.Value;
                TimeSpan timeSpan = seconds < 0 ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds((double)seconds);
                return ((int)timeSpan.TotalHours).ToString("D2") + timeSpan.ToString(@"\:mm\:ss");
            }
        }
        public string PassedKWHourStr
        {
            get
            {
                if (EnergyConsumed == null)
                    return string.Empty;
                return EnergyConsumed.Value.ToString("f2", CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// A session counts as idle once an idle stop date exists.
        /// </summary>
        public bool IsIdle => IdleStopDate != null;
        /// <summary>
        /// A null idle payment flag shows only the currency text. Only a positive IdleTime shows a
        /// cost, either Free or IdlePaymentAmount with two decimals; otherwise the result is a
        /// dash.
        /// </summary>
        public string CostIdle
        {
            get
            {
                if (IdleTariff.PaymentReqired == null)
                    return CurrencyStr;
                if (IdleTime != null && IdleTime > 0)
                {
                    if (IdleTariff.PaymentReqired == false)
                        return ChargingResource.Free;
                    return ((double)IdlePaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                }
                return "-";
            }
        }
        public string PassedKWHourHistoryStr
        {
            get
            {
                if (EnergyConsumed == null)
                    return string.Empty;
                return EnergyConsumed.Value.ToString("f2", CultureInfo.InvariantCulture) + " " + ChargingResource.kWh;
            }

        }

        /// <summary>
        /// A MaxEnergyConsumed of exactly 100 measures progress by time, so 1800 of 3600 seconds
        /// gives 50. Otherwise EnergyConsumed is divided by MaxEnergyConsumed, so 7.5 of 30 gives
        /// 25; this branch also returns empty text when ChargeTime is missing. Both branches cap at
        /// 100 and truncate before printing.
        /// </summary>
        public string PassedPercent
        {
            get
            {
                double Value;
                if (MaxEnergyConsumed == 100)
                {
                    if (MaxChargeTime == null || ChargeTime == null)
                    {
                        return string.Empty;
                    }
                    Value = ((double)ChargeTime / (double)MaxChargeTime) * 100;
                    if (Value > 100) Value = 100;
                }
                else
                {
                    if (MaxEnergyConsumed == null || ChargeTime == null || EnergyConsumed == null)
                    {
                        return string.Empty;
                    }


                    Value = ((double)EnergyConsumed / (double)MaxEnergyConsumed) * 100;
                    if (Value > 100) Value = 100;
                }
                return ((int)Value).ToString();
            }


        }
        public string TariffStr => Tariff?.Description;
        public string ReservationTariffStr => ReservationTariff?.Description;
        public string IdleTariffStr => IdleTariff?.Description;




        /// <summary>
        /// The currency code comes from the charging tariff, never from the reservation or idle
        /// tariff. Its translated name is the currency text in KwtAndPrice, CostIdle, CostChargeStr
        /// and CostStr.
        /// </summary>
        public string CurrencyStr { get
            {
                CurrencyEnum Value = CurrencyEnum.UAH;
                Enum.TryParse(Tariff?.Currency ?? String.Empty, out Value);
                return Value.GetTranslation(Language);
            }
        }

        /// <summary>
        /// A missing payment service is shown as Account. Any other value must be a
        /// PaymentServiceEnum name, because Enum.Parse throws for anything else and nothing here
        /// catches it. Payment must be set.
        /// </summary>
        public string PaymentMethod
        {
            get
            {
                if (Payment.PaymentService == null)
                    return ((PaymentServiceEnum)Enum.Parse(typeof(PaymentServiceEnum), PaymentServiceEnum.Account.ToString())).GetTranslation(Language);
                else

                    return ((PaymentServiceEnum)Enum.Parse(typeof(PaymentServiceEnum), Payment.PaymentService)).GetTranslation(Language);

            }
        }



        /// <summary>
        /// Covers the charge only, using Tariff and PaymentAmount; unlike CostStr it ignores
        /// reservation and idle amounts.
        /// </summary>
        public string CostChargeStr
        {
            get
            {
                if (Tariff.PaymentReqired == null)
                    return CurrencyStr;
                if (Tariff.PaymentReqired == false)
                    return ChargingResource.Free;
                else
                    return ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
            }

        }

        /// <summary>
        /// Checks run in this order. A null payment flag on Tariff shows only the currency. A
        /// reservation uses the reservation tariff flag with PaymentAmount. A positive IdleTime
        /// adds IdlePaymentAmount to PaymentAmount, so 120.5 plus 30 prints "150.50" and the
        /// currency. Otherwise the charge amount is shown alone.
        /// </summary>
        public string CostStr
        {
            get
            {
                if (Tariff.PaymentReqired == null)
                    return CurrencyStr;
                if (ReservationTime != null && ReservationTime > 0)
                {
                    if (ReservationTariff.PaymentReqired == false)
                        return ChargingResource.Free;
                    return ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                }
                if (IdleTime != null && IdleTime > 0)
                {
                    if (Tariff.PaymentReqired == false)
                        return ChargingResource.Free;
                    return ((double)PaymentAmount.Value + (double)IdlePaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                }
                if (Tariff.PaymentReqired == false)
                    return ChargingResource.Free;
                return ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
            }

        }

        /// <summary>
        /// A converted cost appears only when the customer's default currency differs from the
        /// tariff currency and the payment carries an exchange rate. PaymentAmount times the rate
        /// is printed in the customer's currency, so 100 at 0.5 gives "50.00" plus that currency. A
        /// free or unknown payment flag gives empty text.
        /// </summary>
        public string CostWithExChange
        {
            get
            {
                if (App.CustomerData.DefaultCurrency != Tariff?.Currency)
                {
                    if (Payment.ExchangeRate != null)
                    {
                        CurrencyEnum Value = CurrencyEnum.UAH;
                        Enum.TryParse(App.CustomerData.DefaultCurrency ?? String.Empty, out Value);
                        var cur = Value.GetTranslation(Language);
                        var exch = Payment.ExchangeRate;
                        if (Tariff.PaymentReqired == null)
                            return string.Empty;

                        if (Tariff.PaymentReqired == false)
                            return string.Empty;

                        return ((double)(PaymentAmount * exch)).ToString("n2", CultureInfo.InvariantCulture) + " " + cur;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// A number-only cost: "0" for a free or unknown payment, otherwise the amount with two
        /// decimals and group separators.
        /// </summary>
        public string CostWithoutSignStr
        {
            get
            {
                if (Tariff.PaymentReqired == null)
                    return "0";
                if (Tariff.PaymentReqired == false)
                    return "0";
                else
                    return ((double)PaymentAmount.Value).ToString("n2", CultureInfo.InvariantCulture);
            }

        }
        /// <summary>
        /// The brand goes on its own line after a CRLF, then model and registration number share
        /// the next line. Each null part is skipped, and if all three are null the not-selected
        /// text is returned.
        /// </summary>
        public string CarInfo
        {
            get
            {
                string carInfo = string.Empty;
                carInfo += Car?.Brand != null ? Car?.Brand + "\r\n" : string.Empty;
                carInfo += Car?.Model != null ? Car?.Model + " " : string.Empty;
                carInfo += Car?.RegNumber ?? string.Empty;
                if (carInfo != string.Empty)

                    return carInfo;

                return ChargingResource.ElectricCarNotSelected;
            }
        }
        /// <summary>
        /// Uses the same parts as CarInfo, but on one line separated by spaces.
        /// </summary>
        public string CarInfoForPayment
        {
            get
            {
                string carInfo = string.Empty;
                carInfo += Car?.Brand != null ? Car?.Brand + " " : string.Empty;
                carInfo += Car?.Model != null ? Car?.Model + " " : string.Empty;
                carInfo += Car?.RegNumber ?? string.Empty;
                if (carInfo != string.Empty)

                    return carInfo;

                return ChargingResource.ElectricCarNotSelected;
            }
        }
        /// <summary>
        /// Parses the port type with a null fallback and passes the enum name to ReplaceConverter
        /// for the translated text.
        /// </summary>
        public string PortTypeStr
        {
            get
            {
                var type = Port?.PortType;
                var nameType = App.ParseEnum<PortTypeEnum>(type, null);
                return LanreDex.Helpers.ReplaceConverter.GetTranslationPortType(nameType.ToString());
            }
        }
        /// <summary>
        /// Port name, then " - ", then the same translated type that PortTypeStr builds.
        /// </summary>
        public string PortTypeAndNumberStr
        {
            get
            {

                var name = Port?.Name;
                var divider = " - ";
                var type = Port?.PortType;
                var nameType = App.ParseEnum<PortTypeEnum>(type, null);
                return name + divider + LanreDex.Helpers.ReplaceConverter.GetTranslationPortType(nameType.ToString());
            }
        }

        /// <summary>
        /// The translated session status, without the Unknown-port and ChargingUnblocked overrides
        /// that StatusStr applies.
        /// </summary>
        public string MessageStr
        {
            get
            {
                string Value = string.Empty;
                if (String.IsNullOrEmpty(Status))
                {
                    return string.Empty;
                }
                try
                {
                    Value = ((ChargingSessionStatusEnum)Enum.Parse(typeof(ChargingSessionStatusEnum), Status)).GetTranslation(Language);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Value = string.Empty;
                }
                return Value;
            }
        }

        public string CurrAmpereStr
        {
            get
            {
                if (Current == null)
                    return string.Empty;
                return Current.Value.ToString("f2", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Uses nullable arithmetic: if any phase current is null, the sum and the average are null
        /// and empty text is shown. Phases of 10, 11 and 12 give "11.00".
        /// </summary>
        public string CurrAvgAmpereStr
        {
            get
            {
                var avg = (CurrentPhase1 + CurrentPhase2 + CurrentPhase3) / 3;
                if (avg == null)
                    return string.Empty;
                return avg.Value.ToString("f2", CultureInfo.InvariantCulture);
            }
        }


        public string CurrVoltStr
        {
            get
            {
                if (Voltage == null)
                    return string.Empty;
                return Voltage.Value.ToString("f2", CultureInfo.InvariantCulture);
            }
        }
        public string CurrPowerStr
        {
            get
            {
                if (Power == null)
                    return string.Empty;
                return Power.Value.ToString("f2", CultureInfo.InvariantCulture);
            }
        }




        /// <summary>
        /// The raw payment service name, unlike the translated PaymentMethod; Payment must be set.
        /// </summary>
        public string PaymentService
        {
            get
            {
                if (Payment.PaymentService == null)
                    return string.Empty;

                return Payment.PaymentService.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// An unknown payment flag counts as not required.
        /// </summary>
        public bool PaymentReqired
        {
            get
            {
                if (Tariff.PaymentReqired == null)
                    return false;
                return Tariff.PaymentReqired.Value;
            }

        }
        public string TariffDescription
        {
            get
            {
                if (Tariff.Description == null)
                    return string.Empty;
                return Tariff.Description.ToString(CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The sort key is the stop time as an epoch value, taken from the reservation or charge
        /// stop according to SessionType. A missing stop time returns long.MaxValue, so unfinished
        /// sessions sort after every finished one in ascending order.
        /// </summary>
        public long DateForSort
        {
            get
            {

                var date = SessionType == SessionTypeEnum.Reservation ? ReservationStopDateEpochtime : ChargeStopDateEpochtime;

                if (date==null)
                {
                    return long.MaxValue;
                }
                return date.Value;
            }
        }
        /// <summary>
        /// Read from the stored app property on every access, with English as the fallback, so a
        /// language change shows on the next read of any translated member.
        /// </summary>
        private LanguageEnum Language => App.GetProperty("Language", LanguageEnum.en);


        /// <summary>
        /// Builds the chart label for a statistics period from the session's stop time: the
        /// reservation stop for reservations, the charge stop otherwise. Day, AnyDate and unknown
        /// period names return null when that stop time is missing. Week, Month and Year cast it
        /// directly, so it must be set for them.
        /// </summary>
        public string GetStatisticLableStr(string statisticType, CultureInfo cultureInfo)
        {
         
            switch (statisticType)
            {
                case "Day":

                    if(ReservationTime != null && ReservationTime > 0)
                    {
                        if (ReservationStopDate == null) return null;
                        // Hour without padding, then minutes, for example 9:05 or 14:30.
                        return ((DateTime)ReservationStopDate).ToString("H:mm");
                    }
                    if (ChargeStopDate == null) return null;
                        return ((DateTime)ChargeStopDate).ToString("H:mm");
                case "Week":
                    string dayString;
                    if (ReservationTime != null && ReservationTime > 0)
                        dayString = cultureInfo.DateTimeFormat.GetDayName(((DateTime)ReservationStopDate).DayOfWeek);
                    else
                        dayString = cultureInfo.DateTimeFormat.GetDayName(((DateTime)ChargeStopDate).DayOfWeek);

                    // Day name in the given culture with its first letter upper-cased, because
                    // some cultures return lower-case names.
                    return dayString[0].ToString().ToUpper() + dayString.Substring(1);
                case "Month":
                    int dayOfMonth;
                    if (ReservationTime != null && ReservationTime > 0)
                        dayOfMonth = ((DateTime)ReservationStopDate).Day;
                    else
                        dayOfMonth = ((DateTime)ChargeStopDate).Day;
                    // The week of the month is the day divided by 7, rounded up: day 1 gives 1,
                    // day 7 gives 1, day 8 gives 2 and day 31 gives 5.
                    var weekOfMonth = dayOfMonth / 7;
                    if (dayOfMonth % 7 != 0) weekOfMonth++;
                    return weekOfMonth + " " + Resource.TextWeekSmall;
                case "Year":
                    string monthString;
                    if (ReservationTime != null && ReservationTime > 0)
                        monthString = cultureInfo.DateTimeFormat.GetMonthName(((DateTime)ReservationStopDate).Month);
                    else
                        monthString = cultureInfo.DateTimeFormat.GetMonthName(((DateTime)ChargeStopDate).Month);
                    // The first letter upper-cased plus the next two letters gives a three-letter
                    // month label, which needs a month name of at least three characters.
                    return monthString[0].ToString().ToUpper() + monthString.Substring(1, 2);
                case "AnyDate":
                    if (ReservationTime != null && ReservationTime > 0)
                    {
                        if (ReservationStopDate == null) return null;
                        return ((DateTime)ReservationStopDate).ToString("dd.MM");
                    }
                    if (ChargeStopDate == null) return null;
                    return ((DateTime)ChargeStopDate).ToString("dd.MM");
                // Unknown period names fall back to the same day.month label as AnyDate.
                default:
                    if (ReservationTime != null && ReservationTime > 0)
                    {
                        if (ReservationStopDate == null) return null;
                        return ((DateTime)ReservationStopDate).ToString("dd.MM");
                    }
                    if (ChargeStopDate == null) return null;
                    return ((DateTime)ChargeStopDate).ToString("dd.MM");
            }
        }


    }
}
