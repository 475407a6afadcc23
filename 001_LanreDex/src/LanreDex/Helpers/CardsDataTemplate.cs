/*
 * Template selector that ignores the item and container and always returns whatever
 * DefaultCardTemplate holds.
 */
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class CardsDataTemplate : DataTemplateSelector
    {
        public DataTemplate DefaultCardTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return DefaultCardTemplate;
        }
    }
}
