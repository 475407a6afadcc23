using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace LanreDex.Models
{
    /// <summary>
    /// A bank card kept on the device. SecureCardNumber hides all but the last four digits of a
    /// card number and shows any other text (a payment service name) as it is.
    /// </summary>
    public class Card
    {
        public static string MainCardNumber { get; set; } = string.Empty;

        public string Number { get; set; }
        public string ExpMonth { get; set; }
        public string ExpYear { get; set; }
        public string CVV { get; set; }
        public string AboutCard { get; set; }

        [JsonIgnore]
        public bool IsMain => Number == MainCardNumber;

        [JsonIgnore]
        public string SecureCardNumber => Number != null && Number.Length > 4 && IsStringFromDigits(Number) ? "**** " + Number.Substring(Number.Length - 4) : Number;

        /// <summary>
        /// The list row of the main card is drawn green, with the white remove icon.
        /// </summary>
        [JsonIgnore]
        public bool IsMainWhiteCancel => IsMain;
        [JsonIgnore]
        public bool IsMainCancel => !IsMainWhiteCancel;
        [JsonIgnore]
        public Color IsMainColor => IsMainWhiteCancel ? Color.FromHex("#41A250") : (Color)Application.Current.Resources["personalButtonBackground"];
        [JsonIgnore]
        public Color IsMainColorText => IsMainWhiteCancel ? Color.White : (Color)Application.Current.Resources["mainTextColor"];

        [JsonIgnore]
        public string CardType => CardTypeKey(string.IsNullOrEmpty(Number) ? ' ' : Number[0]);

        public static bool IsStringFromDigits(string value) => value.All(char.IsDigit);

        /// <summary>
        /// The card picture for a number's first digit, from the current theme's resources.
        /// </summary>
        public static string CardTypeByFirstNumber(char firstNumber, bool whiteTheme)
        {
            return (string)Application.Current.Resources[CardTypeKey(firstNumber)];
        }

        private static string CardTypeKey(char firstNumber) => firstNumber == '3' ? "american_express" : "maestro";
    }
}
