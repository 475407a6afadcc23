using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Models
{
    /// <summary>
    /// A customer account (main or bonus) with its amounts as the menu and payment cards show them.
    /// </summary>
    public class CustomerAccount : AccountData
    {
        public string AvailableAmountStr => AvailableAmount.GetValueOrDefault().ToString("0.00");
        public string HoldedAmountStr => HoldedAmount.GetValueOrDefault().ToString("0.00");
        public bool HoldedAmountVisibility => HoldedAmount.GetValueOrDefault() > 0;
    }
}
