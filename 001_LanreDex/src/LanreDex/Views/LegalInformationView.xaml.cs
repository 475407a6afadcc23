/*
 * Shows a legal-information page whose text depends on two constructor flags: one picks the Slovak
 * charging texts or the personal-data texts, the other picks the heading. Labels are filled in
 * OnAppearing, after any open popups have been awaited off the stack. The back button and a swipe
 * both pop the page.
 */
using FFImageLoading.Svg.Forms;

using System;
using System.Linq;
using System.Reflection;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalInformationView : ContentPage
    {
        /// <summary>
        /// Both flags are set once in the constructor and read on every appearance by
        /// SetStaticLabels.
        /// </summary>
        bool isTermOfUse, isChoosenSlovakia;
        public LegalInformationView(bool isTermOfUse = false, bool isSlovakia = false)
        {
            this.isTermOfUse = isTermOfUse;
            this.isChoosenSlovakia = isSlovakia;
            InitializeComponent();
        }

        public System.Reflection.Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public void SetStaticLabels()
        {
            if (isChoosenSlovakia)
            {
                LabelInfo.Text = ChargingResource.LegalInfoSlovak;
                LabelInfo2.Text = ChargingResource.LegalInfoSlovak2;
                LabelAgreement.Text = PersonalDataResource.Agreement;
            }
            else
            {
                LabelInfo.Text = PersonalDataResource.LegalInfo;
                LabelInfo2.Text = PersonalDataResource.LegalInfo2;
                LabelAgreement.Text = PersonalDataResource.Agreement;
            }

            // This runs last, so the terms-of-use flag alone decides LabelAgreement, whatever the
            // branch above set.
            if (isTermOfUse)
            {
                LabelAgreement.Text = MenuResource.TermsOfUse;
            }
            else
            {
                LabelAgreement.Text = PersonalDataResource.Agreement;
            }
        }
        protected override async void OnAppearing()
        {   //free stack from popups
            // Awaited before the labels are set, so popups are removed first.
            await Helpers.MyNavigationExtension.PopAllPopups(Navigation, true);
            SetStaticLabels();
            base.OnAppearing();
        }

        async void ButtonBack_Tapped(System.Object sender, System.EventArgs e)
        {
            // A true result means the tap is ignored and the page stays open.
            if (App.IsClickDelayed(500))
                return;
            await App.PopAsync();
        }

        async void OnSwiped(System.Object sender, System.EventArgs e)
        {
            if (App.IsClickDelayed(500))
                return;

            await App.PopAsync();
        }

    }

}
