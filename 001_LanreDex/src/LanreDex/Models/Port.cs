/*
 * Wraps a port record for data binding, turning its status, power supply, charge percentage,
 * tariff and type strings into display text, icon resource paths and visibility flags. Most
 * computed properties compare Status against enum names converted to strings. The getters of
 * Counter, ColorCircle, IsCharge and IsShowAnimation recompute from Status on every read and
 * overwrite their backing fields, so a value passed to their setters raises PropertyChanged but is
 * replaced on the next get.
 */
using System;
using System.ComponentModel;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;

namespace LanreDex.Models
{
    public class Port : PortData, INotifyPropertyChanged
    {
        private string colorCircle;
        private string name;
        private bool isCharge;
        private bool isShowAnimation;
        /// <summary>
        /// The combined CHAdeMO/GB-T type gets a fixed short label; any other type is parsed to the
        /// enum and its string form is passed to the translation helper.
        /// </summary>
        public string PortTypeStr => PortType == PortTypeEnum.CHAdeMO_GB_T.ToString() ? "CHA/GBT" : (ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(PortType) + ""));
        public string Counter
        {
            get
            {
                if (PowerSupply == PowerSupplyEnum.DC.ToString() && ChargedPercent != null && Status == PortStatusEnum.Occupied.ToString())
                {
                    // Only an occupied DC port with a known percentage shows it, e.g. 45 becomes
                    // "45%"; every other case falls back to the port name.
                    return name = ChargedPercent != null ? ChargedPercent.ToString() + "%" : Name;
                }
                return name = Name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Counter");
                }
            }
        }
        public string PortPowerStr => MaxPower.ToString() + " " + Res.ChargingResource.kW;
        /// <summary>
        /// Always two decimals, e.g. a price of 3.5 becomes "3.50".
        /// </summary>
        public string CostStr => string.Format("{0:0.00}", Tariff.Price);
        public string TariffDescriptionStr
        {
            get
            {
                CurrencyEnum currency = CurrencyEnum.USD;
                // A null Tariff or Currency becomes an empty string; when parsing fails, TryParse
                // sets currency to the enum's zero value rather than keeping USD.
                Enum.TryParse(Tariff?.Currency ?? string.Empty, out currency);
                // The language comes from the app property store, with en as the fallback.
                return currency.GetTranslation(App.GetProperty<LanguageEnum>("Language", LanguageEnum.en)) + "/" + Res.ChargingResource.kWh;
            }
        }
        
        public string ColorCircle
        {
            get
            {
                // Checks run in order and the first match picks the icon; the three fault statuses
                // share one icon, and any unlisted status gets the last path.
                if (Status == PortStatusEnum.Available.ToString())
                {
                    return colorCircle = "resource://LanreDex.Assets.StatusPorts.EG.svg";
                }
                if (Status == PortStatusEnum.Occupied.ToString())
                {
                    return colorCircle = "resource://LanreDex.Assets.StatusPorts.EB.svg";
                }
                if (Status == PortStatusEnum.Reserved.ToString())
                {
                    return colorCircle = "resource://LanreDex.Assets.StatusPorts.EP.svg";
                }
                if (Status == PortStatusEnum.EmergencyStop.ToString() || Status == PortStatusEnum.EquipmentFault.ToString() ||
                    Status == PortStatusEnum.Failed.ToString())
                {
                    return colorCircle = "resource://LanreDex.Assets.StatusPorts.ER.svg";
                }
                if (Status == PortStatusEnum.CablePlugged.ToString())
                {
                    return colorCircle = "resource://LanreDex.Assets.StatusPorts.EO.svg";
                }
                return colorCircle = "resource://LanreDex.Assets.StatusPorts.EGr.svg";
            }
            set 
            {
                if (colorCircle != value)
                {
                    colorCircle = value;
                    OnPropertyChanged("ColorCircle");
                }
            }
        }
        public bool IsCharge
        {
            get
            {
                // True for every status except Occupied, including the fault statuses.
                return isCharge = Status != PortStatusEnum.Occupied.ToString();
            }
            set
            {
                if (isCharge != value)
                {
                    isCharge = value;
                    OnPropertyChanged("IsCharge");
                }
            }
        }
        public bool IsShowAnimation
        {
            get
            {
                return isShowAnimation = Status == PortStatusEnum.Occupied.ToString();
            }
            set
            {
                if (isShowAnimation != value)
                {
                    isShowAnimation = value;
                    OnPropertyChanged("IsShowAnimation");
                }
            }
        }
        public bool IsChargedPercent => PowerSupply == PowerSupplyEnum.DC.ToString() ? ChargedPercent != null : false;
        /// <summary>
        /// Unlike Counter, this shows the percentage whatever the supply type or status.
        /// </summary>
        public string ChargedPercentStr => ChargedPercent == null ? Name : ChargedPercent.ToString() + "%";
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters pass their own property name; the empty-string default conventionally means all
        /// properties changed.
        /// </summary>
        public void OnPropertyChanged(string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
