/*
 * Returns TextData when the bound CarouselDataModel has a Width of exactly zero and
 * ProgressBarData otherwise; an item of any other type fails the cast and throws.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class ChargingDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextData { get; set; }
        public DataTemplate ProgressBarData { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ((CarouselDataModel)item).Width == 0 ? TextData : ProgressBarData;
        }
    }
}
