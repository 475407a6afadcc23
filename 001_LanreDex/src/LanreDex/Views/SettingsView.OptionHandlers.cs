using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Controls;
using LanreDex.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using LanreDex.Res;

namespace LanreDex.Views
{
    /// <summary>
    /// Class <c>SettingsView</c> defines XAML file for Application settings page.
    /// </summary>
    public partial class SettingsView : ContentCommonPage
    {
        /// <summary>
        /// Method click event on Refund method checkbox.
        /// Function shows confirm window. If it confirmed showed box call DataManager.ChangeCustomerData
        /// </summary>
        async void PickerRefundMethod_CheckedChanged(object sender, EventArgs e)
        {
            // Programmatic changes to the picker are made while isAppearing is true, so this guard
            // keeps them from asking for confirmation or saving again.
            if (isAppearing)
            {
                return;
            }
            if (!await DisplayAlert(ChargingResource.Warning,
                              MenuResource.SwitchRefundTypeQuestion,
                              ChargingResource.Yes, ChargingResource.No))
            {
                // Raise the flag before reverting the picker, so the SelectedIndex change below
                // does not re-enter this handler and show the dialog a second time.
                isAppearing = true;
                // Reverting by swapping 0 and 1 assumes the picker has exactly two options: 0 for
                // refund to card and 1 for refund to account.
                if (PickerRefundMethod.SelectedIndex == 1)
                {
                    PickerRefundMethod.SelectedIndex = 0;
                }
                else
                {
                    PickerRefundMethod.SelectedIndex = 1;
                }
                // Cleared only after the revert, so later user changes are handled again.
                isAppearing = false;
                return;
            }
            // Index 1 adds the RM setting. Any other index sends no setting at all, and the list
            // joins to no entries.
            var NewSettings = new List<SettingEnum>();
            if (PickerRefundMethod.SelectedIndex == 1)
            {
                NewSettings.Add(SettingEnum.RM);
                LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }
            else
            {
                NewSettings.Clear();
                LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
            }

            // Only Id and Settings are filled in, so this request carries just the refund choice.
            var newData = new CustomerData()
            {
                Id = App.CustomerData.Id,
                Settings = String.Join<SettingEnum>(",", NewSettings)
            };

            var result = await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(newData, false));
            if (result)
            {
                // The local App.CustomerData is changed only after the save reports success.
                App.CustomerData.Settings = newData.Settings;
            }
        }

        /// <summary>
        /// Method clicked on refund to virtual card option in lables
        /// </summary>
        void LabelRefundToVirtualAccount_Tapped(object sender, EventArgs e)
        {
            PickerRefundMethod.SelectedIndex = 1;
            // Uses the same description text that PickerRefundMethod_CheckedChanged sets for index
            // 1.
            LabelRefundDiscription.Text = MenuResource.RefondToAccountDiscription + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        /// <summary>
        /// Method clicked on refund to card option in lables
        /// </summary>
        void LabelRefundToCard_Tapped(object sender, EventArgs e)
        {
            PickerRefundMethod.SelectedIndex = 0;
            // Uses the same description text that PickerRefundMethod_CheckedChanged sets for index
            // 0.
            LabelRefundDiscription.Text = MenuResource.RefondToCardDiscription + Environment.NewLine + MenuResource.SettingAppliesToAllCards;
        }

        /// <summary>
        /// Method click event on active session frame.
        /// Function copies the charging sessions to a list, removes finished idle tariff sessions whose idle time has not started and shows the session process.
        /// </summary>
        async void ActiveSessionClicked(object sender, EventArgs e)
        {
            // The JSON round trip builds new session objects, so RemoveAll below works on a copy
            // and leaves App.ChargingSessions unchanged.
            var aSessions = JsonConvert.DeserializeObject<List<ChargingSession>>(JsonConvert.SerializeObject(App.ChargingSessions));
            // Drops sessions that have an idle tariff, are SessionDone and have no IdleStartDate.
            // Only the count that remains decides which page opens.
            aSessions.RemoveAll(s => s.IdleTariffId.HasValue && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString());
            if (aSessions.Count == 1)
            {
                var session = App.ChargingSessions.FirstOrDefault(s => !(s.IdleTariffId.HasValue && s.IdleStartDate == null && s.Status == ChargingSessionStatusEnum.SessionDone.ToString()));
                // If Status is null or not an enum member name, status keeps the enum's default
                // value and the switch is reached with that.
                Enum.TryParse(session?.Status, out ChargingSessionStatusEnum status);
                switch (status)
                {
                    case ChargingSessionStatusEnum.SessionStart:
                        await App.PushAsync(new ChargingProcessView(session));
                        break;
                    case ChargingSessionStatusEnum.ReservationStarted:
                        await App.PushAsync(new ReservProcessPage(session, true));
                        break;
                    // Any status other than ReservationStarted opens the charging process page.
                    default:
                        await App.PushAsync(new ChargingProcessView(session));
                        break;
                }
            }
            else
            {
                ((MainMenuView)App.MasterCommonPage).CellSessions_Tapped(null, null);
            }
        }

        /// <summary>
        /// Method click event on text label TermsOfUse.
        /// </summary>
        async void LabelTermsOfUse_Tapped(object sender, EventArgs e)
        {
            // Leaves without navigating when App.IsClickDelayed returns true.
            if (App.IsClickDelayed())
            {
                return;
            }
            await App.PushAsync(new LegalInformationView(true));
        }

        /// <summary>
        /// Method click event on text label SwitchPushNotif.
        /// </summary>
        void LabelPushNotif_Tapped(object sender, EventArgs e)
        {
            SwitchPushNotif.IsToggled = !SwitchPushNotif.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchEmailNotif.
        /// </summary>
        void LabelEmailNotif_Tapped(object sender, EventArgs e)
        {
            SwitchEmailNotif.IsToggled = !SwitchEmailNotif.IsToggled;
        }

        /// <summary>
        /// Method Switch toggle event on switch notification deliveries.
        /// Function crates list SettingEnum and call DataManager.ChangeCustomerData
        /// </summary>
        async void SwitchNotifDelivery_Toggled(object sender, EventArgs e)
        {
            if (isAppearing)
            {
                return;
            }
            // The whole delivery list is rebuilt from both switches on every toggle, so each save
            // sends the full current state. With both switches off, the list is empty.
            var newDelivery = new List<NotificationDeliveryEnum>();
            if (SwitchEmailNotif.IsToggled)
            {
                newDelivery.Add(NotificationDeliveryEnum.EM);
            }
            if (SwitchPushNotif.IsToggled)
            {
                newDelivery.Add(NotificationDeliveryEnum.MA);
            }
            // Only Id and NotificationDeliveries are filled in.
            var newData = new CustomerData
            {
                Id = App.CustomerData.Id,
                NotificationDeliveries = string.Join<NotificationDeliveryEnum>(",", newDelivery)
            };
            //call delay for call update customer, not for error management.
            var result = await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(newData, false));
            if (result)
            {
                // The local value is replaced only after the save succeeds.
                App.CustomerData.NotificationDeliveries = newData.NotificationDeliveries;
            }
        }

        /// <summary>
        /// Method click event on text label SwitchAddFunds.
        /// </summary>
        void LabelAddFunds_Tapped(object sender, EventArgs e)
        {
            SwitchAddFunds.IsToggled = !SwitchAddFunds.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchChargingStarted.
        /// </summary>
        void LabelChargingStarted_Tapped(object sender, EventArgs e)
        {
            SwitchChargingStarted.IsToggled = !SwitchChargingStarted.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchChargingInterrupted.
        /// </summary>
        void LabelChargingInterrupted_Tapped(object sender, EventArgs e)
        {
            SwitchChargingInterrupted.IsToggled = !SwitchChargingInterrupted.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchChargingDone.
        /// </summary>
        void LabelChargingDone_Tapped(object sender, EventArgs e)
        {
            SwitchChargingDone.IsToggled = !SwitchChargingDone.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchReservationIsOver.
        /// </summary>
        void LabelReservationIsOver_Tapped(object sender, EventArgs e)
        {
            SwitchReservationIsOver.IsToggled = !SwitchReservationIsOver.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchConnectionLost.
        /// </summary>
        void LabelSwitchConnectionLost_Tapped(object sender, EventArgs e)
        {
            SwitchConnectionLost.IsToggled = !SwitchConnectionLost.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchIdleStart.
        /// </summary>
        void LabelSwitchIdleStart_Tapped(object sender, EventArgs e)
        {
            SwitchIdleStart.IsToggled = !SwitchIdleStart.IsToggled;
        }

        /// <summary>
        /// Method click event on text label SwitchIdleEnd.
        /// </summary>
        void LabelSwitchIdleEnd_Tapped(object sender, EventArgs e)
        {
            SwitchIdleEnd.IsToggled = !SwitchIdleEnd.IsToggled;
        }

        /// <summary>
        /// Method Switch toggle event on switch notification types.
        /// Function crates list NotificationsTypes and call DataManager.ChangeCustomerData
        /// </summary>
        async void SwitchNotifType_Toggled(object sender, EventArgs e)
        {
            if (isAppearing)
            {
                return;
            }
            // The list is rebuilt from all eight switches in a fixed order. For example, with only
            // ChargingStarted and IdleEnd on, the saved value is "CS,ID".
            var newNotifTypes = new List<NotificationTypeEnum>();
            if (SwitchAddFunds.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.AF);
            }
            if (SwitchChargingStarted.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.CS);
            }
            if (SwitchChargingInterrupted.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.CI);
            }
            if (SwitchChargingDone.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.CD);
            }
            if (SwitchReservationIsOver.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.RO);
            }
            if (SwitchConnectionLost.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.PC);
            }
            if (SwitchIdleStart.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.IS);
            }
            if (SwitchIdleEnd.IsToggled)
            {
                newNotifTypes.Add(NotificationTypeEnum.ID);
            }

            // Only Id and NotificationTypes are filled in.
            var newData = new CustomerData
            {
                Id = App.CustomerData.Id,
                NotificationTypes = string.Join<NotificationTypeEnum>(",", newNotifTypes)
            };
            //call delay for call update customer, not for error management.
            var result = await App.RunTaskWithDelay(App.DataManager.ChangeCustomerData(newData, false));
            if (result)
            {
                // The local value is replaced only after the save succeeds.
                App.CustomerData.NotificationTypes = newData.NotificationTypes;
            }
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerTheme TextLight - DARK.
        /// </summary>
        void LabelDark_Tapped(object sender, EventArgs e)
        {
            // Theme indices: 0 is dark, 1 is light and 2 is system. They must match the item order
            // of PickerTheme.
            PickerTheme.SelectedIndex = 0;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerTheme TextLight - Light.
        /// </summary>		
        void LabelLight_Tapped(object sender, EventArgs e)
        {
            PickerTheme.SelectedIndex = 1;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerTheme TextLight - System.
        /// </summary>
        void SystemTheme_Tapped(object sender, EventArgs e)
        {
            PickerTheme.SelectedIndex = 2;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerCult TextRus - RUS.
        /// </summary>		
        void LabelRus_Tapped(object sender, EventArgs e)
        {
            // Culture indices: 0 is UKR, 1 is RUS, 2 is ENG, 3 is PORT and 4 is SLOVAK. They must
            // match the item order of PickerCult.
            PickerCult.SelectedIndex = 1;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerCult TextRus - ENG.
        /// </summary>		
        void LabelEngl_Tapped(object sender, EventArgs e)
        {
            PickerCult.SelectedIndex = 2;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerCult TextRus - UKR.
        /// </summary>		
        void LabelUkr_Tapped(object sender, EventArgs e)
        {
            PickerCult.SelectedIndex = 0;
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerCult TextRus - PORT.
        /// </summary>		
        void LabelPort_Tapped(object sender, EventArgs e)
        {
            PickerCult.SelectedIndex = 3;
        }

        void LabelPaymentReturnType_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Method Lable_Tapped event on PickerCult TextRus - SLOVAK.
        /// </summary>	
        void LabelSlovakia_Tapped(object sender, EventArgs e)
        {
            PickerCult.SelectedIndex = 4;
        }
    }
}
