/*
 * Refreshes the page the user is looking at and handles the sessions menu tap. UpdateCurrentPage
 * calls UpdatePage on whichever content page is visible, and ClickSessions shows refillPage in the
 * detail area and closes the menu.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using LanreDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Serialization;

namespace LanreDex.Views
{
    public partial class MainMenuView : MasterCommonPage
    {
        void UpdateCurrentPage() {
            base.OnAppearing();

            var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Last();

            // When the menu itself tops the stack, the visible page is the root of its detail
            // navigation page; the casts throw if the detail has another type.
            if (page is MainMenuView)
            {
                ((ContentCommonPage)((TransitionNavigationPage)((MainMenuView)page).Detail).RootPage).UpdatePage();
            }
            else
            {
                // Other pages refresh only when their navigation page's current page is a
                // ContentCommonPage.
                if (App.GetNavigationPage(page).CurrentPage is ContentCommonPage)
                {
                    ((ContentCommonPage)App.GetNavigationPage(page).CurrentPage).UpdatePage();
                }
            }
        }

        async void ClickSessions(object sender, System.EventArgs e)
        {
            try
            {
                if (App.IsClickDelayed(500)) return;
                App.isNeedUpdateCard = true;
                SetDetail(refillPage);
                IsPresented = false;
                ActiveCell.IsVisible = false;
            }
            catch (Exception ex)
            {
                // Catching here keeps an exception in this async void handler from escaping and
                // crashing the app.
                Crashes.TrackError(ex);
            }
        }
    }
}
