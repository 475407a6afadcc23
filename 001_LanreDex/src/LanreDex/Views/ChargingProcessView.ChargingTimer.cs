/*
 * Refreshes the charging page's time labels every half second until the timer's cancellation token
 * fires. When the session has an idle start date, it shows idle time plus any idle payment and
 * currency in TimeChargIdle; otherwise, once a charge start is known, it shows charge time in
 * TimeCharg. Label writes are posted to the UI thread, cancellation ends the loop quietly, and
 * other errors go to App Center Crashes.
 */
using System;
using System.Threading.Tasks;
using Norrivio.Chargers.FrontendCommon;
using Microsoft.AppCenter.Crashes;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Views
{
    public partial class ChargingProcessView : ContentPage
    {
        public async Task StartChargingTimer()
        {
            try
            {
                do
                {
                    if (this.ChargingSession.IdleStartDate != null)
                    {
                        // In minute mode this counts down (MaxChargeTime seconds minus time since
                        // idle start: 3600 s with 1000 s passed shows 00:43:20); otherwise it
                        // counts up.
                        TimeSpan localTimeIdle = (chargingMode != ChargingMode.Minute) ? DateTime.Now - this.ChargingSession.IdleStartDate.Value : TimeSpan.FromSeconds(this.ChargingSession.MaxChargeTime.Value) - (DateTime.Now - this.ChargingSession.IdleStartDate.Value);
                        // Clamps an expired countdown to 00:00:00 instead of a negative span.
                        if (localTimeIdle < TimeSpan.FromSeconds(0))
                            localTimeIdle = TimeSpan.FromSeconds(0);

                        // Checked before posting so a cancelled timer queues no further label
                        // update.
                        chargeTimerCancelSource.Token.ThrowIfCancellationRequested();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var IdleSumm = "";
                            if (this.ChargingSession.IdlePaymentAmount != null)
                            {
                                IdleSumm = " / " + this.ChargingSession.IdlePaymentAmount.ToString() + " " + ReplaceConverter.GetCurrencyTranslation(App.CustomerData.DefaultCurrency);
                            }
                               TimeChargIdle.Text= localTimeIdle.ToString(@"hh\:mm\:ss") +  IdleSumm ;

                        });
                    }
                    else if (this.ChargingSession?.ChargeStartDateEpochtime != null)
                    {
                        //Not it didn't go in idle state so show charge time
                        var localTime = (chargingMode != ChargingMode.Minute) ? DateTime.Now - this.ChargingSession.ChargeStartDate.Value : TimeSpan.FromSeconds(this.ChargingSession.MaxChargeTime.Value) - (DateTime.Now - this.ChargingSession.ChargeStartDate.Value);
                        // Same clamp as the idle branch.
                        if (localTime < TimeSpan.FromSeconds(0))
                            localTime = TimeSpan.FromSeconds(0);

                        chargeTimerCancelSource.Token.ThrowIfCancellationRequested();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TimeCharg.Text = localTime.ToString(@"hh\:mm\:ss");
                        });
                    }

                    // The delay observes the token, so cancelling mid-wait throws and exits the
                    // loop through the catches below.
                    await Task.Delay(500, chargeTimerCancelSource.Token); //0.5s
                } while (true);
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            { Crashes.TrackError(ex); }
        }
    }
}
