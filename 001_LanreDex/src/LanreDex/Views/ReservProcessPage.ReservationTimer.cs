/*
 * Polls every 1.5 seconds to show the time left on a reservation, and ends the reservation once
 * that time runs out. Each pass refills the app-wide session queue from the backend when it is
 * empty. If the watched session is not in the queue, the method fetches it, adds it, subscribes to
 * its updates and stops the loop. Otherwise it takes the queued copy, works out the remaining time
 * and writes it to the countdown label. Cancelling the page's token ends the loop quietly, and
 * other errors are reported to App Center Crashes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.Chargers.FrontendCommon;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class ReservProcessPage : ContentPage
    {
        private async Task RunReservationTimer()
        {
            try
            {
                while (true)
                {
                    if (App.ChargingSessions.Count == 0)
                    {
                        var sessions = await App.DataManager.GetActiveChargingSessions(App.CustomerData.Id);
                        // The fetched list replaces the whole queue, so an empty result leaves it
                        // empty and the refresh runs again on the next pass.
                        App.ChargingSessions = new ConcurrentQueue<ChargingSessionData>(sessions);
                        if (sessions.Count != 0)
                        {
                            foreach (var item in sessions)
                            {
                                // Subscriptions start in the background without being awaited, so
                                // the loop is not held up by them.
                                Task.Run(async () => await App.SubscribeChargingSessionById(item.Id)).Forget();
                            }
                        }
                    }

                    if (App.ChargingSessions.FirstOrDefault(chr => chr.Id == chargingSessionData.Id) == null)
                    {
                        var chargingSession = await App.RunTaskWithDelay(App.DataManager.GetChargingSession(chargingSessionData.Id));
                        Console.WriteLine("GetSessionData!!!!!!!!!!!!!!!!!!");
                        if (chargingSession == null)
                        {
                            continue;
                        }

                        // This check keeps a session that was queued in the meantime from being
                        // added twice.
                        if (App.ChargingSessions.ToList().FindIndex(s => s.Id == chargingSession.Id) == -1)
                        {
                            App.ChargingSessions.Enqueue(chargingSession);
                        }

                        Task.Run(async () => await App.SubscribeChargingSessionById(chargingSession.Id)).Forget();
                        return;
                    }

                    cancelTimer?.Token.ThrowIfCancellationRequested();
                    // The queued copy is read again on each pass, so the countdown uses the
                    // session's latest state.
                    chargingSessionData = App.ChargingSessions.ToList().Find(chr => chr.Id == chargingSessionData.Id);

                    // For example, a start at 10:00:00 with 900 seconds allowed, read at 10:05:30,
                    // gives 00:09:30. A missing start date makes the result null.
                    var time = chargingSessionData.ReservationStartDate + TimeSpan.FromSeconds(chargingSessionData.MaxReservationTime.Value) - DateTime.Now;

                    if (time == null)
                    {
                        time = TimeSpan.FromSeconds(chargingSessionData.MaxReservationTime.Value);
                    }

                    // While the payment still needs a hold, the label is left unchanged and the
                    // reservation is not stopped.
                    if (chargingSessionData.Payment.Status != PaymentStatusEnum.NeedToHold.ToString())
                    {
                        if (time?.Minutes >= 0 && time?.Seconds >= 0)
                        {
                            LabelLeftValue.Text = String.Format("{0:hh\\:mm\\:ss}", time);
                        }
                        else
                        {
                            // Once either the minutes or the seconds turn negative, the
                            // reservation is stopped and the loop ends.
                            await Task.Run(StopReservation);
                            return;
                        }
                    }

                    await Task.Delay(1500);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, null);
            }
        }
    }
}
