/*
 * Data holder for one carousel card: charging readings as ready-made strings, plus a text color
 * and a Width. ChargingDataTemplateSelector picks the text template when Width is exactly zero and
 * the progress-bar template otherwise.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class CarouselDataModel
    {
        public string StopReason { get; set; }
        public string CurrVoltStr { get; set; }
        public string CurrAmpereStr { get; set; }
        public string CurrPowerStr { get; set; }
        public string KwhData { get; set; }
        public string Battery { get; set; }
        public string BatterySvg { get; set; }
        public string MaxCurrent { get; set; }
        public string CurrAvgAmpereStr { get; set; }
        public Color TextColor { get; set; }
        public double Width { get; set; }
    }
}
