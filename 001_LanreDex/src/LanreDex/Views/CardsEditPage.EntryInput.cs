/*
 * Filters typing in the card editing entries: digit-only entries are capped at sixteen characters,
 * the expiry entry gets a slash after two characters and a five-character limit, and tap handlers
 * move focus to the card number, expiry or CVV entry. Each correction reassigns Text, which raises
 * TextChanged again, so the handlers re-check the edited value.
 */
using System;
using System.Linq;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class CardsEditPage : ContentPage
    {
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomEntry myEntry = (CustomEntry)sender;
            if (myEntry.Text == string.Empty && myEntry != EntryCardNumber)
            {
                return;
            }
            // Drops only the last character, the one typed most recently when typing at the end.
            if (!myEntry.Text.All(char.IsDigit))
            {
                myEntry.Text = myEntry.Text.Remove(myEntry.Text.Length - 1);
                return;
            }
            if (myEntry.Text.Length > 16)
            {
                myEntry.Text = myEntry.Text.Remove(myEntry.Text.Length - 1);
                return;
            }
        }
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            EntryCardNumber.Focus();
        }
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            EntryExpDate.Focus();
        }
        void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            EntryCVV.Focus();
        }
        void EntryExpDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = EntryExpDate.Text;
            if (text.Length == 0)
                return;

            // When OldTextValue is null the lifted comparison is false, so this branch is skipped.
            if (e.NewTextValue.Length > e?.OldTextValue?.Length)
            {
                if (text.Length == 2)
                {
                    // Typing "12" stores "12" and appends "/", re-entering with "12/", which no
                    // branch changes.
                    myMonth = EntryExpDate.Text;
                    EntryExpDate.Text += @"/";
                    return;
                }
                else if (text.Length > 5)
                {
                    text = text.Remove(text.Length - 1);
                    EntryExpDate.Text = text;
                    return;
                }
                else if (text.Length == 5)
                {
                    EntryCVV.Focus();
                    return;
                }
            }
            else if (e.OldTextValue?.Length == 3)
            {
                // Backspacing "12/" to "12" also removes the second digit, leaving "1".
                text = text.Remove(text.Length - 1);
                EntryExpDate.Text = text;
            }
        }
    }
}
