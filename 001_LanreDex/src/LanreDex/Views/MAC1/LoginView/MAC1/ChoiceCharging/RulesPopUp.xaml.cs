/*
 * Shows a popup with a title, a list of pricing rules and optional idle and tariff price rows, and
 * closes on any button. Callers set PortId, OriginalPrice and IdlePrice before calling
 * SetResource, because SetResource reads those properties to fill and show the price rows. The
 * "don't remind" button adds PortId to a JSON list of port ids kept in Preferences under
 * "IsShowedTariffAlert" before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Norrivio.Chargers.BackendCommon;
using LanreDex.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;

namespace LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RulesPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        public int PortId { get; set; } = -1;
        public string OriginalPrice { get; set; } = String.Empty;
        public string IdlePrice { get; set; } = String.Empty;

        public RulesPopUp(string title, List<PriceItem> itemSource)
        {
            InitializeComponent();
            // Height grows 18 per rule from 230 and is capped at 500. For example, 5 rules give
            // 320, while 20 rules would give 590 and are capped at 500.
            Main.HeightRequest = (230 + (itemSource.Count) * 18) < 500 ? 230 + (itemSource.Count) * 18 : 500;
            TitleLabel.Text = title;
            // A JSON round trip turns each PriceItem into a RuleItem by matching property names.
            // Each of these two lines deserializes a separate list.
            this.ListViewItem.BindingContext = JsonConvert.DeserializeObject<List<RuleItem>>(JsonConvert.SerializeObject(itemSource));
            this.ListViewItem.ItemsSource = JsonConvert.DeserializeObject<List<RuleItem>>(JsonConvert.SerializeObject(itemSource));
            // Clearing the selection keeps a tapped row from staying highlighted.
            this.ListViewItem.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;

            // With no rules, the list is hidden and only the title and price rows remain.
            if (itemSource.Count == 0)
            {
                ListViewItem.IsVisible = false;
            }
            else
            {
                ListViewItem.IsVisible = true;
            }
        }

        public bool IsSaved { get; set; }

        public void SetResource()
        {
            ButtonOK.Text = "OK";
            ButtonDontShow.Text = Res.ChargingResource.DontRemind;
            TariffLabel.Text = "🅿️ " + Res.ChargingResource.Idle + ": ";
            TariffLabelPrice.Text = IdlePrice;
            // An empty price hides its whole row instead of showing a bare label.
            if (IdlePrice != string.Empty)
            {
                IdleStack.IsVisible = true;
            } else
            {
                IdleStack.IsVisible = false;
            }
            TariffLabelOrigin.Text = Res.ChargingResource.Tariff + ":";
            TariffLabelOriginPrice.Text = OriginalPrice;
            if (OriginalPrice != string.Empty)
            {
                OriginStack.IsVisible = true;
            } else
            {
                OriginStack.IsVisible = false;
            }
        }

        private async void CloseType_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true);
        }

        private async void ButtonOK_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true);
        }

        private async void ButtonDontShow_Clicked(object sender, EventArgs e)
        {
            // -1 means no port was set, so nothing is stored but the popup still closes.
            if (this.PortId != -1)
            {
                var result = Preferences.Get("IsShowedTariffAlert", "default");
                // "default" means the key is absent, so the first press stores a one-element list.
                if (result == "default")
                {
                    var showedlist = new List<int>();
                    showedlist.Add(this.PortId);
                    var showed = JsonConvert.SerializeObject(showedlist);
                    Preferences.Set("IsShowedTariffAlert", showed);
                } else
                {
                    var alreadyshowed = new List<int>();
                    alreadyshowed = JsonConvert.DeserializeObject<List<int>>(result);
                    var index = alreadyshowed.FindIndex(item => item == this.PortId);
                    // The port is added only if it is not already present, so the stored list
                    // stays free of duplicates.
                    if (index == -1)
                    {
                        alreadyshowed.Add(this.PortId);
                        var tempstring = JsonConvert.SerializeObject(alreadyshowed);
                        Preferences.Set("IsShowedTariffAlert", tempstring);
                    }
                }
            }
            await Navigation.PopPopupAsync(true);
        }
    }
}
