/*
 * Handles a tap on a station widget's quick-start control. It lists the ports bound to the tapped
 * element in an action sheet, starts a charging session on the chosen port and opens the
 * charging-progress page. The session start and fetch go through App.DataManager, wrapped in
 * App.RunTaskWithDelay. The new session is added to the shared App.ChargingSessions queue and
 * subscribed to in the background. Any exception along the way is reported to Crashes and not
 * shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Res;
using LanreDex.Views;
using LanreDex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Norrivio.Chargers.FrontendCommon;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WidgetStation : ContentView
    {
        /// <summary>
        /// The tapped element is either a Grid or an animation view, and both carry the port list
        /// as their BindingContext.
        /// </summary>
        private async void QuickStart_Tapped(object sender, EventArgs e)
        {
            try
            {
                List<PortData> ports;
                if (sender is Grid)
                {
                    var currentGrid = sender as Grid;
                    ports = currentGrid.BindingContext as List<PortData>;
                }
                else
                {
                    var currentAnimationView = sender as Lottie.Forms.AnimationView;
                    ports = currentAnimationView.BindingContext as List<PortData>;
                }

                // Sorting happens in place, so the bound list itself is reordered by Name using
                // ordinal-free string CompareTo before the labels are built.
                ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
                var list = new List<string>();
                // An empty port list shows no sheet and the handler simply ends.
                if (ports.Count > 0)
                {
                    foreach (Norrivio.Chargers.BackendCommon.PortData d in ports)
                    {
                        // Each label has the form "Name - translated port type - MaxPower kW", so
                        // a port named A1 with MaxPower 22 reads "A1 - <type> - 22 kW". The same
                        // format is rebuilt below to map the choice back to a port, so both
                        // expressions must change together.
                        list.Add(d.Name + " - " + ReplaceConverter.GetTranslationPortType(App.ParseEnum<Norrivio.Chargers.BackendCommon.PortTypeEnum>(d.PortType).ToString()) + " - " + d.MaxPower + " " + ChargingResource.kW);
                    }

                    string[] array = list.ToArray();

                    string actionSheet = await App.Current.MainPage.DisplayActionSheet(ChargingResource.ChoosePort + ": ", ChargingResource.Cancel, null, array);

                    PortData currentPort;

                    if (actionSheet != ChargingResource.Cancel)
                    {
                        // Find returns the first port whose rebuilt label equals the chosen text,
                        // so two ports with identical labels resolve to the earlier one in sorted
                        // order.
                        currentPort = ports.Find((item) => item.Name + " - " + ReplaceConverter.GetTranslationPortType(App.ParseEnum<PortTypeEnum>(item.PortType).ToString()) + " - " + item.MaxPower + " " + ChargingResource.kW == actionSheet);
                    }
                    else
                    {
                        return;
                    }

                    // If no port matches the returned text, nothing further happens.
                    if (currentPort != null)
                    {
                        var initChargingSession = await App.RunTaskWithDelay(App.DataManager.StartChargingSession(currentPort.Id,
                                                                  FrontEndEnum.MobileApp,
                                                                  DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                                                                  "https://charging.example/web/LiqPayMobileRedir",
                                                                  App.CustomerData.Id,
                                                                  App.CustomerData.DefaultCarId,
                                                                  null,
                                                                  null,
                                                                  100,
                                                                  PaymentServiceEnum.Account,
                                                                  App.DeviceToken), null);

                        // A result whose id and payment string both equal those of the type's
                        // default value counts as a failed start, so open popups are closed and
                        // the handler returns.
                        var emptySession = default(StartChargingSessionData);
                        if (initChargingSession.ChargingSessionId == emptySession.ChargingSessionId && initChargingSession.PaymentString == emptySession.PaymentString)
                        {
                            await this.Navigation.PopAllPopups();
                            return;
                        }

                        var chargingSession = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(initChargingSession.ChargingSessionId), null);

                        // A null session means there is nothing to follow, so the user gets a
                        // short "session completed" toast instead of the progress page.
                        if (chargingSession == null)
                        {
                            await this.Navigation.PopAllPopups();
                            Toast.ToastShort(this.Navigation, ChargingResource.SessionCompleted);
                        }
                        else
                        {
                            chargingSession.Port = currentPort;

                            // The session is queued only when no queued session already has the
                            // same Id, which keeps duplicates out of App.ChargingSessions.
                            if (App.ChargingSessions.ToList().FindIndex((ChargingSessionData s) => s.Id == chargingSession.Id) == -1)
                            {
                                App.ChargingSessions.Enqueue(chargingSession);
                            }

                            // For a user who is not logged in, the update task is started and the
                            // guest cookies are saved, but only if a credentials manager is
                            // registered.
                            if (!App.DataManager.IsLoggedIn)
                            {
                                App.RunUpdateChargingSessionsTask();

                                DependencyService.Get<Helpers.ICredentialsManager>(DependencyFetchTarget.GlobalInstance)?.SaveGuestCredentials(App.DataManager.Cookies);
                            }

                            Analytics.TrackEvent("Quick start");

                            // The subscription runs on the thread pool and is not awaited, so the
                            // progress page opens without waiting for it.
                            Task.Run(() => { return App.SubscribeChargingSessionById(chargingSession.Id); }).Forget();

                            await App.PushAsync(new ChargingProcessView(chargingSession));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are tracked and then swallowed, leaving the user on the current screen
                // without any message.
                Crashes.TrackError(ex);
            }
        }
    }
}
