/*
 * Wraps a backend payment record with display properties for a payment history list: date,
 * localized currency, type, service and status text, colours, a signed amount, and amounts
 * compared against the customer's default currency. Every translation uses Language, which is read
 * from the app properties and falls back to English. The charging session is attached by
 * SetChargingSession or by setting CurChargingSession. Until then, properties that depend on the
 * session show "-" or empty text, and TypeColor skips its reservation and charging colours. When a
 * name fails to parse as an enum, the error is reported to App Center Crashes and the text is left
 * empty.
 */
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Models
{
    public class Payment: PaymentData
    {

        /// <summary>
        /// Formats as two-digit day.month.year and 24-hour time, followed by a trailing space. A
        /// missing creation date shows "-".
        /// </summary>
        public string DateStr
        {
            get
            {
                if (CreationDate == null)
                {
                    return "-";
                }
                else
                {
                    return ((DateTime)CreationDate).ToString("dd.MM.yy HH:mm ");
                }

            }
        }

        public string CurrencyStr
        {
            get
            {
                CurrencyEnum curEnum = CurrencyEnum.UAH;
                // The Currency text is parsed into CurrencyEnum, then translated through
                // GetTranslation for the current language.
                Enum.TryParse(Currency ?? string.Empty, out curEnum);
                return curEnum.GetTranslation(Language);
            }
        }

        public string AccountAmount
        {
            get
            {
                // The customer's default currency is read from App.CustomerData on every get. Four
                // cases follow. A foreign currency with a null amount gives "-". A foreign
                // currency with an ExchangeRate gives the converted amount with the default
                // currency's name. A foreign currency without a rate gives the raw amount with the
                // payment's own currency. The same currency gives the raw amount.
                if (App.CustomerData.DefaultCurrency != Currency)
                {
                    if (AccountTotalAmount == null)
                    {
                        return "-";
                    }
                    else
                    {
                        CurrencyEnum currencyEnum = CurrencyEnum.UAH;
                        Enum.TryParse(App.CustomerData.DefaultCurrency ?? string.Empty, out currencyEnum);
                        var localCurStr = currencyEnum.GetTranslation(Language);
                        if (ExchangeRate != null)
                        {
                            // Conversion multiplies by ExchangeRate and formats to two decimals
                            // with invariant culture. For example, 100 at rate 0.5 gives "50.00"
                            // followed by the default currency's translated name.
                            double? sum = AccountTotalAmount * ExchangeRate;
                            string res = (sum?.ToString("f2", CultureInfo.InvariantCulture)??"")  + " "+ localCurStr;
                            if (res != string.Empty)
                            {
                                return res;
                            }
                            else return "-";
                        }
                        else if (AccountTotalAmount != null)
                        {
                            return AccountTotalAmount?.ToString("f2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                        }
                        else
                        {
                            return "-";
                        }
                    }
                }
                else if (AccountTotalAmount != null)
                {
                    return AccountTotalAmount?.ToString("f2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                }
                else
                {
                    return "-";
                }
            }
            // The setter discards assignments, so the value always comes from the getter.
            set
            {
            }
        }

        public string AccInCurrency
        {
            get {
                if (App.CustomerData.DefaultCurrency != Currency)
                {
                    if (AccountTotalAmount == null)
                    {
                        return "-";
                    }
                    else
                    {
                        // Unlike AccountAmount, the converted sum here is labelled with the
                        // payment's own currency (CurrencyStr), not the customer's default
                        // currency.
                        double? sum = AccountTotalAmount * ExchangeRate;
                        return sum?.ToString("f2", System.Globalization.CultureInfo.InvariantCulture) + " " + CurrencyStr;
                    }
                }
                else if (AccountTotalAmount != null)
                {
                    return AccountTotalAmount?.ToString("f2", CultureInfo.InvariantCulture) + " " + CurrencyStr;
                }
                else
                {
                    return "-";
                }
            }
        }

        public Color TypeColor
        {
            get
            {
                // The order of checks sets precedence. A Spending payment whose session has a
                // reservation time above 0 is purple, even if the session also has a start date. A
                // Spending payment with a started session is green. Any payment flagged as idle is
                // gold. Everything else uses the theme's mainTextColor resource.
                if (PaymentType == PaymentTypeEnum.Spending.ToString())
                {
                    if(CurChargingSession?.ReservationTime != null && CurChargingSession?.ReservationTime > 0)
                    { return Color.FromHex("#ce97f7"); }
                }
                if (PaymentType == PaymentTypeEnum.Spending.ToString())
                {
                    if (CurChargingSession != null && CurChargingSession.ChargeStartDate !=null)
                    { return Color.FromHex("#41A250"); }
                }
                if (PaymentForIdle != null)//(2) оплата за idle  (gold color - ffbc2d))
                {
                    if ((bool)PaymentForIdle)
                    { return Color.FromHex("#FFBC2D"); }
                }
                return (Color)Application.Current.Resources["mainTextColor"];
            }
        }
        /// <summary>
        /// Type of payment (for session, for reservation, idle, or payment type name)
        /// </summary>
        public string TypeStr
        {
            get
            {
                string type = string.Empty;
                if (string.IsNullOrEmpty(PaymentType))
                {
                    return string.Empty;
                }

                if (PaymentType == PaymentTypeEnum.Spending.ToString())
                {
                    // The idle flag is checked before the session, so an idle payment gets the
                    // Idle label even without a session. Any other Spending payment needs a
                    // session to be labelled.
                    if (PaymentForIdle != null && (bool)PaymentForIdle)  //(2) оплата за idle  (gold color - ffbc2d))
                    { type = Res.ChargingResource.Idle; } 
                    else if (CurChargingSession == null)
                    {
                        return string.Empty;
                    }
                    else if (CurChargingSession.ReservationTime != null && CurChargingSession.ReservationTime > 0)
                    { type = Res.PaymentArchiveResource.PaymentForReservation; }
                    else
                    {
                        type = Res.PaymentArchiveResource.PaymentForCharging;
                    }
                }
                else
                {
                    try
                    {
                        // Enum.Parse throws on text that names no PaymentTypeEnum member. The
                        // error is reported to Crashes and an empty label is shown instead.
                        type =((PaymentTypeEnum)Enum.Parse(typeof(PaymentTypeEnum), PaymentType)).GetTranslation(Language);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        type = string.Empty;
                    }

                }
                return type;

            }
        }

        public string AdditionalInfo { get; private set; }

        public string Service
        {
            get
            {
                string service = string.Empty;
                if (string.IsNullOrEmpty(PaymentService))
                {
                    return string.Empty;
                }
                
                try
                {
                    // Same parse, translate and report-on-failure pattern as TypeStr, applied to
                    // PaymentService.
                    service = ((PaymentServiceEnum)Enum.Parse(typeof(PaymentServiceEnum), PaymentService)).GetTranslation(Language);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    service = string.Empty;
                }
                return service;

            }
        }

        public Color AmoundColor
        {
            get
            {
                // Only AddFunds and FixAddingFunds are green. Spending, the withdrawal types,
                // Internal and any unrecognised type are red.
                switch (PaymentType)
                {
                    case "Spending":
                         return Color.FromHex("#CC4F49");
                    
                    case "AddFunds":
                        return Color.FromHex("#41A250");

                     case "FixAddingFunds":
                        return Color.FromHex("#41A250");

                     case "WithdrawFunds":
                        return Color.FromHex("#CC4F49");

                    case "FixWithdrawing":
                        return Color.FromHex("#CC4F49");

                    case "Internal":
                        return Color.FromHex("#CC4F49");

                    default:
                        return Color.FromHex("#CC4F49");

                }
            }
        }

        public string AmountPaidStr
        {
            get
            {
                string sign = string.Empty;
                // Only four types get a sign; FixAddingFunds, FixWithdrawing and unknown types
                // show the bare number.
                switch (PaymentType)
                {
                    case "Spending":
                        sign = "-";
                        break;
                    case "AddFunds":
                        sign = "+";
                        break;
                    case "WithdrawFunds":
                        sign = "-";
                        break;
                    case "Internal":
                        sign = "-";
                        break;
                }


                double postfix = 0;
                if (AmountPaid != null)
                {
                    postfix = (double)AmountPaid;
                }

                // "n2" with invariant culture adds comma thousands separators. A Spending amount
                // of 1234.5 shows "-1,234.50", and a null amount shows "0.00".
                return $"{sign}{postfix.ToString("n2", CultureInfo.InvariantCulture)}";
            }
        }

        /// <summary>
        /// This property hides the inherited Status string. It reads base.Status and returns the
        /// localized PaymentStatusEnum text, so bindings to Status get the translation while the
        /// raw value stays on the base.
        /// </summary>
        public string Status
        {
            get
            {
                string status = string.Empty;
                if (string.IsNullOrEmpty(base.Status))
                {
                    return string.Empty;
                }

                try
                {
                    status = ((PaymentStatusEnum)Enum.Parse(typeof(PaymentStatusEnum), base.Status)).GetTranslation(Language);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    status = string.Empty;
                }
                return status;
            }
        }

        public string ChargingSessionStr
        {
            get
            {
                if (CurChargingSession == null)
                {
                    return "-";
                }
                return CurChargingSession.IdStr;
            }
        }

        /// <summary>
        /// True whenever CurChargingSession is set, either directly or by a successful
        /// SetChargingSession.
        /// </summary>
        public bool IsChargSessExist=>CurChargingSession != null;

        public ChargingSession CurChargingSession { get; set; }

        private LanguageEnum Language
        {
            // Read from the app properties under "Language" on each access, so a language change
            // takes effect the next time a value is read.
            get { return App.GetProperty<LanguageEnum>("Language", LanguageEnum.en); }

        }

        public void SetChargingSession(List<ChargingSessionData> chargingSessionDatas, DateTime dateStart, DateTime dateEnd)
        {
            // Takes the first session whose PaymentId equals this payment's Id. If none matches,
            // CurChargingSession keeps its previous value.
            var session = chargingSessionDatas.Find(sess => sess.PaymentId == Id);
            if(session!=null)
            {
                // A JSON round trip turns the base ChargingSessionData into a separate
                // ChargingSession object, carrying over every property that serializes.
                CurChargingSession = Newtonsoft.Json.JsonConvert.DeserializeObject<ChargingSession>(Newtonsoft.Json.JsonConvert.SerializeObject(session));
            }




        }


    }
}
