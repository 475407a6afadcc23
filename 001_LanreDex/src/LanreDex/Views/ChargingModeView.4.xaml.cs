/*
 * Each predicate here tests a PayOption against the card in currentItem, comparing the option's
 * name or description with that card's SecureCardNumber or AboutCard value using string equality.
 */
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.StringResource.Text;
using LanreDex.Views._0._1_MAC_1._1_LoginView._0._1_MAC_1._1._1._4_ChoiceCharging.ChargingModeSelection.PopupsViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargingModeView : ContentPage {
        /// <summary>
        /// All predicates dereference this field, so it must be assigned before any of them runs,
        /// or a NullReferenceException follows.
        /// </summary>
        Helpers.CardsModelCarousel currentItem;
        /// <summary>
        /// Static, so every instance of the page shares one value, which starts as true.
        /// </summary>
        public static bool? FreeOfCharging { get; set; } = true;

        private bool IsCardNumberOption(PayOption item) {
            return item.OptionName == currentItem.SecureCardNumber;
        }

        private bool IsAboutCardOption(PayOption item) {
            return item.OptionName == currentItem.AboutCard;
        }

        /// <summary>
        /// Unlike the name tests, this compares the option's description with SecureCardNumber.
        /// </summary>
        private bool IsCardNumberDescriptionOption(PayOption item) {
            return item.OptionDescription == currentItem.SecureCardNumber;
        }

        /// <summary>
        /// Applies the same name test as IsCardNumberOption.
        /// </summary>
        private bool IsCardNumberOptionForSession(PayOption item) {
            return item.OptionName == currentItem.SecureCardNumber;
        }

        private bool IsAboutCardOptionForSession(PayOption item) {
            return item.OptionName == currentItem.AboutCard;
        }

        private bool IsCardNumberDescriptionOptionForSession(PayOption item) {
            return item.OptionDescription == currentItem.SecureCardNumber;
        }
    }
}
