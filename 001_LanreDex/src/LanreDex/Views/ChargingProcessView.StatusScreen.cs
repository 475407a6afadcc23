/*
 * Refreshes the charging screen from the current session: it rebuilds the circle and carousel
 * data, rebinds the summary labels, then shows or hides controls according to the session status.
 * A status string is parsed into ChargingSessionStatusEnum and a switch sets the visible state for
 * each phase; the idle phase also fetches a fresh copy of the session from App.DataManager. After
 * the switch, an Unknown port status overrides whatever the switch chose. The isCharging and
 * showChargingData fields it sets are shared with the rest of the partial class, and any exception
 * is reported to App Center Crashes and swallowed.
 */
using System;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class ChargingProcessView : ContentPage
    {
        /// <summary>
        /// Async because only the SessionIdle branch awaits a server call; every other status path
        /// finishes synchronously. Since the whole body sits in one try block, a failure part way
        /// through leaves the controls set before that point unchanged and the rest untouched.
        /// </summary>
        private async Task CheckViewToUpdate()
        {
            try
            {
                // Only chargingSessionData is null-checked, but the body reads the ChargingSession
                // property instead, so a null ChargingSession would throw and end up in the catch
                // below.
                if (chargingSessionData != null)
                {
                    BindingContext = ChargingSession;

                    // Runs before the isThreePhaseCharging branch further down.
                    CheckNumberOfPhases(ChargingSession);

                    // A session with an idle start date hides both carousels; otherwise only
                    // ChargingDataTypeCarousel is turned back on and the WithNullGrid variant
                    // keeps whatever visibility it had.
                    if (chargingSessionData.IdleStartDate != null)
                    {
                        ChargingDataTypeCarousel.IsVisible = false;
                        ChargingDataTypeCarouselWithNullGrid.IsVisible = false;
                    }
                    else
                        ChargingDataTypeCarousel.IsVisible = true;

                    // The guard checks only that the collection is non-empty, yet it writes index
                    // 1 here and also fills ChargingDatas[0]. With exactly one element the second
                    // write throws and the catch ends the refresh.
                    if (CircleDatas.Count > 0)
                    {
                        // Each item is replaced with a new object rather than edited in place. The
                        // name uses ?? "--", so a null energy string shows "--" but an empty
                        // string stays empty, and the text is the literal prefix followed by the
                        // planned amount and the kWh unit.
                        CircleDatas[0] = new CircleData()
                        {
                            Name = ChargingSession.PassedKWHourStr?.ToString() ?? "--",
                            Text = $"з {ChargingSession.PlannedKwString} {ChargingResource.kWh}",
                            IsPay = false,                           
                        };                        

                        // The second circle is the payment circle (IsPay true), pairing the cost
                        // without sign against the held payment amount and currency. Payment is
                        // dereferenced without a null check.
                        CircleDatas[1] = new CircleData
                        {
                            Name = ChargingSession.CostWithoutSignStr?.ToString() ?? "--",
                            Text = $"з {ChargingSession.Payment.AmountHold} {ChargingSession.CurrencyStr}",
                            IsPay = true,
                        };

                        // Three-phase sessions take the averaged current (CurrAvgAmpereStr);
                        // single-phase sessions below take CurrAmpereStr. In every branch only an
                        // exactly empty string becomes "--", and a null value passes through as
                        // null.
                        if (isThreePhaseCharging)
                        {
                            // Here a null MaxCurrent makes ?.ToString() return null, which is not
                            // equal to string.Empty, so MaxCurrent is set to null rather than
                            // "--". The single-phase path tests for null explicitly instead.
                            ChargingDatas[0] = new CarouselDataModel()
                            {
                                CurrAmpereStr = ChargingSession.CurrAvgAmpereStr == string.Empty ? "--" : ChargingSession.CurrAvgAmpereStr,
                                CurrPowerStr = ChargingSession.CurrPowerStr == string.Empty ? "--" : ChargingSession.CurrPowerStr,
                                CurrVoltStr = ChargingSession.CurrVoltStr == string.Empty ? "--" : ChargingSession.CurrVoltStr,
                                MaxCurrent = ChargingSession?.MaxCurrent?.ToString() != string.Empty ? ChargingSession.MaxCurrent?.ToString() : "--",
                                Width = 0,
                                KwhData = ChargingResource.kW,
                            };
                        }
                        else
                        {
                            // Splitting on MaxCurrent null lets a missing limit show "--";
                            // otherwise it is formatted with ToString.
                            if (ChargingSession?.MaxCurrent == null)
                            {
                                ChargingDatas[0] = new CarouselDataModel()
                                {
                                    CurrAmpereStr = ChargingSession.CurrAmpereStr == string.Empty ? "--" : ChargingSession.CurrAmpereStr,
                                    CurrPowerStr = ChargingSession.CurrPowerStr == string.Empty ? "--" : ChargingSession.CurrPowerStr,
                                    CurrVoltStr = ChargingSession.CurrVoltStr == string.Empty ? "--" : ChargingSession.CurrVoltStr,
                                    MaxCurrent = "--",
                                    Width = 0,
                                    KwhData = ChargingResource.kW,
                                };
                            }
                            else
                            {
                                // MaxCurrent is known to be non-null here, so its ToString result
                                // is used unless it is empty.
                                ChargingDatas[0] = new CarouselDataModel()
                                {
                                    CurrAmpereStr = ChargingSession.CurrAmpereStr == string.Empty ? "--" : ChargingSession.CurrAmpereStr,
                                    CurrPowerStr = ChargingSession.CurrPowerStr == string.Empty ? "--" : ChargingSession.CurrPowerStr,
                                    CurrVoltStr = ChargingSession.CurrVoltStr == string.Empty ? "--" : ChargingSession.CurrVoltStr,
                                    MaxCurrent = ChargingSession?.MaxCurrent?.ToString() != string.Empty ? ChargingSession.MaxCurrent?.ToString() : "--",
                                    Width = 0,
                                    KwhData = ChargingResource.kW,
                                };
                            }
                        }
                    }

                    // These bindings are set up again by path name on every call, each label bound
                    // straight to ChargingSession, so later property-change notifications from the
                    // session keep the percent, energy, cost and currency text current.
                    LabelPercent.SetBinding(Label.TextProperty, "PassedPercent");
                    LabelPercent.BindingContext = ChargingSession;

                    LabelPassed.SetBinding(Label.TextProperty, "PassedKWHourStr");
                    LabelPassed.BindingContext = ChargingSession;

                    LabelPayments.SetBinding(Label.TextProperty, "CostWithoutSignStr");
                    LabelPayments.BindingContext = ChargingSession;

                    LabelPaymentsSign.SetBinding(Label.TextProperty, "CurrencyStr");
                    LabelPaymentsSign.BindingContext = ChargingSession;

                    // The battery percentage is passed on to the progress bar helper on each
                    // refresh.
                    SetProgressBarProcent(ChargingSession.BatteryPercentage);

                    // The status arrives as a string and is turned into the enum here; the switch
                    // below depends on this value.
                    var status = App.ParseEnum<ChargingSessionStatusEnum>(ChargingSession.Status, null);

                    // Only SessionIdle keeps the idle grid and its button, so leaving the idle
                    // state always hides them here before any case runs.
                    if (status != ChargingSessionStatusEnum.SessionIdle)
                    {
                        GridIdleInfo.IsVisible = false;
                        ButtonNextGridIdle.IsVisible = false;
                    }
                    // Reset to visible on each call; only the Unknown-port override at the end
                    // hides it again.
                    StackLayoutPersents.IsVisible = true;

                    switch (status)
                    {
                        // Waiting for payment verification: the next button stays enabled and an
                        // image taken from the application resources replaces the charging info
                        // and animation.
                        case ChargingSessionStatusEnum.SessionStart:

                            LabelInstructions.Text =
                                ChargingResource.WaitPaymentVerification;
                            LabelInstructions.IsVisible = true;
                            ButtonNext.IsEnabled = true;
                            ButtonNext.Opacity = 1;
                            indicatorViewData.IsVisible = false;

                            ImageStatusStop.IsVisible = false;
                            GridChargingInfo.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            indicatorView.IsVisible = false;
                            SetImageStatus((string)Application.Current.Resources["EOpurse"]);
                            ImageStatus.IsVisible = true;

                            showChargingData = false;
                            CloudImage.IsVisible = false;

                            DataTypeCarousel.IsVisible = false;
                            GridAnimation.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            ChargeLabel.IsVisible = false;

                            break;
                        // Payment is held and the port is being prepared: the port circle is shown
                        // and charging data stays hidden.
                        case ChargingSessionStatusEnum.PaymentHolded:

                            LabelInstructions.Text =
                                ChargingResource.WaitPortInit;
                            ChargingDataTypeCarouselWithNullGrid.IsVisible = false;
                            LabelInstructions.IsVisible = true;
                            ButtonNext.IsEnabled = true;
                            ButtonNext.Opacity = 1;


                            isCharging = false;

                            ImageStatusStop.IsVisible = false;
                            GridChargingInfo.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            ShowPortCircle();
                            ImageStatus.IsVisible = true;

                            showChargingData = false;
                            GridAnimation.IsVisible = false;
                            CloudImage.IsVisible = false;
                            indicatorView.IsVisible = false;

                            DataTypeCarousel.IsVisible = false;
                            indicatorViewData.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            ChargeLabel.IsVisible = false;
                            break;

                        // Cable not yet inserted: GridChargingInfo is shown, but its carousel
                        // grids, timer and status string are hidden so only the port circle and
                        // the instruction appear.
                        case ChargingSessionStatusEnum.ChargingUnblocked:

                            LabelInstructions.Text = ChargingResource.InsertCable;
                            LabelInstructions.IsVisible = true;
                            DataTypeCarousel.IsVisible = false;
                            ChargeLabel.IsVisible = false;
                            GridAnimation.IsVisible = false;
                            indicatorViewData.IsVisible = false;
                            ButtonNext.IsEnabled = true;
                            ButtonNext.Opacity = 1;

                            ImageStatusStop.IsVisible = false;

                            GridChargingInfo.IsVisible = true;

                            ChargingDataTypeCarouselWithNullGrid.IsVisible = false;
                            ChargingDataTypeCarouselGrid.IsVisible = false;
                            TimeCharg.IsVisible = false;
                            StatusStr.IsVisible = false;
                            indicatorView.IsVisible = false;
                            GridLabelStop.IsVisible = false;

                            ShowPortCircle();

                            isCharging = false;
                            ImageStatus.IsVisible = true;
                            showChargingData = false;
                            CloudImage.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;

                            break;
                        // The only case that sets isCharging to true and shows the live carousel
                        // and animation.
                        case ChargingSessionStatusEnum.ChargingStarted:
                            ButtonNext.IsEnabled = true;
                            ButtonNext.Opacity = 1;
                            
                            ChargeLabel.IsVisible = true;
                            // The data indicator appears only when isFastCharging and
                            // App.isGetFirst are both true.
                            indicatorViewData.IsVisible = isFastCharging && App.isGetFirst;
                            TimeCharg.IsVisible = true;
                            ImageStatus.IsVisible = false;
                            ChargingDataTypeCarousel.IsVisible = true;
                            animationView.IsVisible = true;
                            // Plays whatever animation is currently assigned; only the SessionIdle
                            // case below assigns a file, and nothing here resets it.
                            animationView.PlayAnimation();
                            LabelInstructions.IsVisible = false;
                            GridChargingInfo.IsVisible = true;
                            ImageStatusStop.IsVisible = false;
                            GridLabelStop.IsVisible = false;

                            isCharging = true;
                            StatusStr.IsVisible = true;
                            DataTypeCarousel.IsVisible = true;
                            showChargingData = false;
                            CloudImage.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;

                            break;

                        // Interrupted and stopped sessions disable the next button and dim it to
                        // 0.25 opacity, each showing its own resource image.
                        case ChargingSessionStatusEnum.ChargingInterrupted:
                            LabelInstructions.IsVisible = false;
                            ButtonNext.IsEnabled = false;
                            ButtonNext.Opacity = 0.25;
                            SetImageStatus((string)Application.Current.Resources["ERbig"]);
                            ImageStatus.IsVisible = true;
                            animationView.IsVisible = false;
                            ImageStatusStop.IsVisible = false;
                            ChargeLabel.IsVisible = false;
                            indicatorViewData.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            showChargingData = false;
                            GridAnimation.IsVisible = false;
                            indicatorView.IsVisible = false;
                            isCharging = false;
                            CloudImage.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            break;
                        case ChargingSessionStatusEnum.ChargingStopped:
                            LabelInstructions.IsVisible = false;
                            ButtonNext.IsEnabled = false;
                            ButtonNext.Opacity = 0.25;
                            indicatorView.IsVisible = false;
                            SetImageStatus((string)Application.Current.Resources["EObig"]);
                            ImageStatus.IsVisible = true;
                            animationView.IsVisible = false;
                            ImageStatusStop.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            showChargingData = false;
                            indicatorViewData.IsVisible = false;
                            isCharging = false;
                            CloudImage.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ChargeLabel.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            break;

                        // This case is the only one that does not set showChargingData, so the
                        // Unknown-port override below uses the value left from an earlier call.
                        case ChargingSessionStatusEnum.PaymentProcess:
                            LabelInstructions.IsVisible = false;
                            GridChargingInfo.IsVisible = true;
                            // Called on the way into payment processing and again for the idle
                            // state.
                            ChargeValuesVisibleChange();
                            ChargeLabel.IsVisible = false;
                            animationView.IsVisible = false;
                            SetImageStatus((string)Application.Current.Resources["EOpurse"]);
                            ImageStatus.IsVisible = true;
                            ButtonNext.IsEnabled = false;
                            indicatorView.IsVisible = false;
                            ImageStatusStop.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            ButtonNext.Opacity = 0.25;
                            isCharging = false;
                            GridAnimation.IsVisible = false;
                            CloudImage.IsVisible = false;
                            indicatorViewData.IsVisible = false;
                            IdleCar.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            break;
                        // Fetches the session again by Id for its idle tariff; every other value
                        // in this case still comes from ChargingSession. A null result or null
                        // IdleTariff throws and is caught below.
                        case ChargingSessionStatusEnum.SessionIdle:
                            var session = await App.DataManager.GetChargingSession(ChargingSession.Id);
                            
                            LabelInstructionsIdle.Text = ChargingResource.TakeCable;
                            IdleCar.IsVisible = true;
                            LabelPrice.Text = session.IdleTariff.Description != null ? session.IdleTariff.Description.ToString() : string.Empty;
                            // A null idle start date shows empty text instead of a formatted date.
                            LabelChargingStart.Text = ChargingSession.IdleStartDate == null ? string.Empty : ChargingSession.IdleStartDate.ToString();

                            // Set to true here and to false further down in this same case, so the
                            // final state is hidden.
                            GridChargingInfo.IsVisible = true;
                            ChargingDataTypeCarousel.IsVisible = false;
                            ChargeValuesVisibleChange();
                            CarouselCircleDataGrid.IsVisible = false;
                            animationView.IsVisible = true;
                            // Switches the animation file before playing it.
                            animationView.Animation = "EllipseOrange.json";
                            animationView.PlayAnimation();
                            ChargeLabel.IsVisible = false;
                            ImageStatus.IsVisible = false;
                            ButtonNext.IsEnabled = false;
                            indicatorView.IsVisible = false;
                            ImageStatusStop.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            ButtonNext.Opacity = 0.25;
                            isCharging = false;
                            GridAnimation.IsVisible = false;
                            CloudImage.IsVisible = false;
                            showChargingData = false;
                            indicatorViewData.IsVisible = false;
                            GridChargingInfo.IsVisible = false;
                            GridIdleInfo.IsVisible = true;

                            // The ordinary next-button grid is swapped for the idle-specific one,
                            // which the check above the switch hides again once the status leaves
                            // SessionIdle.
                            ButtonNextGrid.IsVisible = false;
                            ButtonNextGridIdle.IsVisible = true;

                            // Each FormattedString is a plain caption span followed by a bold
                            // value span, e.g. caption ": " then the energy total in bold.
                            var sumChargeStr = new FormattedString();
                            sumChargeStr.Spans.Add(new Span { Text = $"{ChargingResource.SumCharge}: " });
                            sumChargeStr.Spans.Add(new Span { Text = ChargingSession.PassedKWHourHistoryStr, FontAttributes = FontAttributes.Bold});

                            var endTimeStr = new FormattedString();
                            endTimeStr.Spans.Add(new Span { Text = $"{ChargingResource.TimeEndedCharging} " });
                            // 24-hour time such as 14:05:09; a null stop date leaves the bold span
                            // with null text.
                            endTimeStr.Spans.Add(new Span { Text = ChargingSession.ChargeStopDate?.ToString("HH:mm:ss"), FontAttributes = FontAttributes.Bold });

                            PlannedKwLabel.FormattedText = sumChargeStr;
                            TimeEndLabel.FormattedText = endTimeStr;
                            break;

                        // Any other status, including one that does not parse to a known value,
                        // shows the generic animation grid with the next button disabled and
                        // clears imageStatusStr.
                        default:
                            ImageStatus.IsVisible = false;
                            showChargingData = false;
                            LabelInstructions.IsVisible = false;
                            ButtonNext.IsEnabled = false;
                            indicatorView.IsVisible = false;
                            isCharging = false;
                            IdleCar.IsVisible = false;
                            ButtonNext.Opacity = 0.25;

                            GridAnimation.IsVisible = true;
                            ChargeLabel.IsVisible = false;
                            CloudImage.IsVisible = false;

                            animationView.IsVisible = true;
                            animationView.PlayAnimation();

                            imageStatusStr = string.Empty;
                            ImageStatusStop.IsVisible = false;
                            GridLabelStop.IsVisible = false;
                            ButtonNextGrid.IsVisible = true;
                            indicatorViewData.IsVisible = false;
                            break;
                    }

                    // Runs after the switch so it overrides the case that just ran; a null Port
                    // skips the override entirely.
                    if (ChargingSession.Port != null)
                    {
                        // The port status is a string compared to the enum name, so the match is
                        // exact and case-sensitive.
                        if (ChargingSession.Port.Status == PortStatusEnum.Unknown.ToString())
                        {
                            ImageStatusStop.IsVisible = true;
                            ImageStatus.IsVisible = false;
                            GridLabelStop.IsVisible = true;
                            GridChargingInfo.IsVisible = false;
                            StackLayoutPersents.IsVisible = false;
                            // Every case except PaymentProcess sets showChargingData to false, so
                            // in those states this shows CloudImage and hides the carousel.
                            DataTypeCarousel.IsVisible = showChargingData;
                            CloudImage.IsVisible = !showChargingData;
                            IdleCar.IsVisible = false;
                            ButtonNext.IsEnabled = false;
                            ButtonNext.Opacity = 0.25;
                            animationView.IsVisible = false;
                            LabelInstructions.IsVisible = false;
                        }
                    }
                       
                }
            }
            catch (Exception x)
            {
                // Records the exception as a handled error and returns normally, so callers never
                // see the failure.
                Crashes.TrackError(x);
            }
        }
    }
}
