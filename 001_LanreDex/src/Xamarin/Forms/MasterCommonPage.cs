/*
 * Requires each subclass to set the active menu item by id.
 */
namespace Xamarin.Forms
{
    public abstract class MasterCommonPage : MasterDetailPage
    {
        public abstract void SetActiveMenuItem(int id);
    }
}
