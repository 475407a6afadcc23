using Norrivio.Chargers.BackendCommon;
using Xamarin.Forms;

namespace LanreDex.Models
{
    /// <summary>
    /// A customer's car with the text and picture the car pickers show.
    /// </summary>
    public class Car : CarData
    {
        public string BrandAndModelAndYear => $"{Brand} {Model}";
        /// <summary>
        /// The brand's picture, named after the brand.
        /// </summary>
        public string ImageUrl => Brand ?? string.Empty;
        /// <summary>
        /// The list row of the default car is drawn green, with the white remove icon.
        /// </summary>
        public bool IsMainWhiteCancel => Id == App.CustomerData?.DefaultCarId;
        public bool IsMainCancel => !IsMainWhiteCancel;
        public Color IsMainColor => IsMainWhiteCancel ? Color.FromHex("#41A250") : (Color)Application.Current.Resources["personalButtonBackground"];
        public Color IsMainColorText => IsMainWhiteCancel ? Color.White : (Color)Application.Current.Resources["mainTextColor"];
    }
}
