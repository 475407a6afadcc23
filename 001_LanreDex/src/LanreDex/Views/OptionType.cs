/*
 * Lists the kinds of option as a plain enum whose values are implicit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
        public enum OptionType
        {
            /// <summary>
            /// Values count up from zero in declaration order, so inserting a member renumbers the
            /// ones after it.
            /// </summary>
            MainAccount, BonusAccount, Card, AddCard, GPWebpay,
            WriteCard, WriteCard2, WriteCard3, WriteCard4,
            BonusBalance, AppleToPay
        }
}
