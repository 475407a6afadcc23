using Xamarin.Forms;

namespace LanreDex
{
    /// <summary>
    /// The navigation page of the app's stacks and of each main-menu detail; its root is one of
    /// the app's refreshable pages.
    /// </summary>
    public class TransitionNavigationPage : NavigationPage
    {
        public TransitionNavigationPage(Page root) : base(root)
        {
        }

        public new ContentCommonPage RootPage => base.RootPage as ContentCommonPage;
    }
}
