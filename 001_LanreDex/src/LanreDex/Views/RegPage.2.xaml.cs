using Xamarin.Forms;
using LanreDex;
using LanreDex.Helpers;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegPage : ContentCommonPage
    {
    }
}
