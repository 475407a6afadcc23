/*
 * Handles a tap on a station's quick-start control. It reads the tapped element's port list, lets
 * the user pick one port from an action sheet, starts a charging session on that port and opens
 * the charging progress page. The chosen text is matched back to a port by rebuilding the same
 * label for every port, so both label expressions must stay identical. Any exception is reported
 * to AppCenter Crashes instead of propagating.
 */
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;

namespace LanreDex.Views
{
	public partial class NativeStationInfoView : ContentView
    {
		private async void QuickStart_Tapped(object sender, EventArgs e)
		{
			try
			{
                List<PortData> ports;
                // The sender must be a Grid or a Lottie AnimationView whose BindingContext is a
                // List<PortData>; any other sender or context makes the cast throw, and the catch
                // reports it.
                if (sender is Grid)
                {
                    ports = (List<PortData>)((Grid)sender).BindingContext;
                }
                else
                {
                    ports = (List<PortData>)((Lottie.Forms.AnimationView)sender).BindingContext;
                }
                
                // Sorts the bound list in place by name, so the action sheet shows ports in name
                // order.
                ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
                List<String> enumerableTypes = new List<string>();
                if (ports.Count != 0)
                {
                    foreach (var port in ports)
                    {
                        enumerableTypes.Add(port.Name + " - " + LanreDex.Helpers.ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(port.PortType).ToString()) + " - " +
                            port.MaxPower.ToString() + " " + ChargingResource.kW);
                    }
                    var portsType = enumerableTypes.ToArray();
                    var actionSheet = await Application.Current.MainPage.DisplayActionSheet(ChargingResource.ChoosePort + ": ", ChargingResource.Cancel, null, portsType);

                    // Cancel returns before PopAsync, so the current page stays open.
                    if (actionSheet == ChargingResource.Cancel)
                    {
                        return;
                    }

                    // If two ports produce the same label, Find returns the first in sorted order;
                    // if nothing matches, currentPort is null and only PopAsync runs.
                    var currentPort = ports.Find(item => item.Name + " - " + LanreDex.Helpers.ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(item.PortType).ToString()) + " - " +
                            item.MaxPower.ToString() + " " + ChargingResource.kW == actionSheet);

                    if (currentPort != null)
                    {
                        var startChargingSessionData = await App.RunTaskWithDelay(App.DataManager.StartChargingSession(currentPort.Id,
                            FrontEndEnum.MobileApp,
                            Xamarin.Essentials.DeviceInfo.Platform + " " + Xamarin.Essentials.DeviceInfo.VersionString,
                            "https://chargers.example/web/LiqPayMobileRedir",
                            App.CustomerData.Id, App.CustomerData.DefaultCarId, null, null, 100, PaymentServiceEnum.Account, App.DeviceToken));
                        // Both the session ID and the payment string left at their defaults count
                        // as a failed start, so popups are closed and the page is kept.
                        if (startChargingSessionData.ChargingSessionId == default && startChargingSessionData.PaymentString == default)
                        {
                            await Navigation.PopAllPopups(true);
                            return;
                        }
                        ChargingSessionData chargingSession = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(startChargingSessionData.ChargingSessionId));
                        // A null session is treated as already finished, and a short toast tells
                        // the user.
                        if (chargingSession == null)
                        {
                            await Navigation.PopAllPopups(true);
                            Helpers.Toast.ToastShort(Navigation, ChargingResource.SessionCompleted);
                            return;
                        }
                        chargingSession.Port = currentPort;

                        // Checks by Id so that a session already in the queue is not added twice.
                        if (App.ChargingSessions.ToList().FindIndex(s => s.Id == chargingSession.Id) == -1)
                        {
                            App.ChargingSessions.Enqueue(chargingSession);
                        }

                        if (App.DataManager.IsLoggedIn == false)
                        {
                            App.RunUpdateChargingSessionsTask();
                            // The null-conditional call skips saving the cookies when no
                            // credentials manager is registered.
                            DependencyService.Get<Helpers.ICredentialsManager>()?.SaveGuestCredentials(App.DataManager.Cookies);
                        }

                        Analytics.TrackEvent("Quick start");

                        // The subscription runs in the background and is not awaited, so opening
                        // the progress page does not wait for it.
                        Task.Run(() => App.SubscribeChargingSessionById(chargingSession.Id)).Forget();

                        await App.PushAsync(new ChargingProcessView(chargingSession));
                    }
                }
                // Also runs when the port list is empty, closing the current page with no action
                // sheet.
                await App.PopAsync();
            }
            catch (Exception ex)
            {
				Crashes.TrackError(ex);
			}
		}
	}
}
