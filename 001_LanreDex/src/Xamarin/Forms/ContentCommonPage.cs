using Xamarin.Forms;

namespace Xamarin.Forms
{
    /// <summary>
    /// Страница контента
    /// </summary>
    public class ContentCommonPage : ContentPage
    {
        /// <summary>
        /// Обновление страницы
        /// </summary>
        public void UpdatePage()
        {
            // Calls the lifecycle handlers directly without navigating, so teardown runs before
            // the page's load logic runs again.
            this.OnDisappearing();
            this.OnAppearing();
        }
    }
}
