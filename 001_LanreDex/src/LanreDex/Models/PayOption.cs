/*
 * Pairs an arbitrary option object with a name and a description, which defaults to "CARD".
 * ToString returns the name, so controls that display the object through ToString show the name.
 */
namespace LanreDex.Models
{
    public class PayOption
    {
        public PayOption(object option, string optionName, string optionDescription = "CARD")
        {
            Option = option;
            OptionName = optionName;
            OptionDescription = optionDescription;
        }
        public object Option { get; set; }
        public string OptionName { get; set; }
        public string OptionDescription { get; set; }

        public override string ToString()
        {
            return OptionName;
        }
    }
}
