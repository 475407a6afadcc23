using Norrivio.Chargers.BackendCommon;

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
    }
}
