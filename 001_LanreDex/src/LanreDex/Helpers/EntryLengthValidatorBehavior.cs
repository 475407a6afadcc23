/*
 * Behavior that keeps an Entry's text within MaxLength by trimming characters from the end
 * whenever the text grows too long.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            if (entry.Text.Length > MaxLength)
            {
                var text = entry.Text;
                // Drops the final character, not necessarily the one just typed. Assigning Text
                // raises TextChanged again, so a longer paste is trimmed one character per pass
                // until it fits.
                text = text.Remove(text.Length - 1);
                entry.Text = text;
            }
        }
    }
}
