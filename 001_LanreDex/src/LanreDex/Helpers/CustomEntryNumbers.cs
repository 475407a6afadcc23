/*
 * CustomEntry subtype that adds no behavior and starts with the same white tint.
 */
namespace LanreDex.Helpers
{
    public class CustomEntryNumbers : CustomEntry
    {
        public CustomEntryNumbers() : base()
        {
        }
    }
}
