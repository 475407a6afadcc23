/*
 * Builds a XAML-compiled page derived from ContentCommonPage, whose constructor only loads its
 * XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using LanreDex.Models;
using LanreDex.Helpers;
using Xamarin.Essentials;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillPage : ContentCommonPage
    {
		public RefillPage()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
