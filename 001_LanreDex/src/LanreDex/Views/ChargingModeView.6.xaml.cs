/*
 * Part of a charging page: a button handler offers a top-up when the primary account balance is
 * negative, and a polling loop keeps the selected port's tariff current until it is cancelled.
 */
using System;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using Norrivio.JALRIDOR.Models;
using Microsoft.AppCenter.Crashes;
using LanreDex.Enums;
using LanreDex.Helpers;
using LanreDex.Models;
using LanreDex.Popups;
using LanreDex.Res;
using LanreDexAPB;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChargingModeView : ContentPage
	{
		async void Button_OnClicked(object sender, EventArgs args)
		{
			CardsModelCarousel card = FramePayment.CurrentItem as CardsModelCarousel;
			// Only acts when the carousel's current card is the primary account and its balance is
			// below zero; a missing card or account skips the prompt.
			if (card?.AboutCard == ChargingResource.PrimaryAccount && App.MainAcc?.AvailableAmount < 0)
			{
				if (await DisplayAlert($"{ChargingResource.Warning}!", ChargingResource.TopUp + "?",
					    ChargingResource.Yes, ChargingResource.No))
				{
					App.isNeedUpdateCard = true;
					await Navigation.PushAsync(new RefillPage(isUnderPupup: false));
					return;
				}
				else
				{
					await Navigation.PopAllPopups(true);
				}
			}
		}	
		
		private async Task TryUpdateTariffPort()
		{
			try
			{	
				// Ends only through cancellation or an exception.
				while (true)
				{
					cancelUpdatePortData?.Token.ThrowIfCancellationRequested();
					var oldNewTariff = false;

					var tempPortDataTest = await App
						.RunTaskWithDelay(App.DataManager.GetPort(selectedPort.Id, "first"), delay: 15000);
			
					// The flag chooses which tariff to compare; a changed description replaces the
					// stored tariff, but a fetched null description never does.
					if (isReserv == true)
					{
						var newReservationTariff = tempPortDataTest?.ReservationTariff;
						oldNewTariff = newReservationTariff?.Description != selectedPort.ReservationTariff.Description;
						if (newReservationTariff?.Description != null && oldNewTariff)
							selectedPort.ReservationTariff = newReservationTariff;
					}
					else
					{
						var newTariff = tempPortDataTest?.Tariff;
						oldNewTariff = newTariff?.Description != selectedPort.Tariff.Description;
						if (newTariff?.Description != null && oldNewTariff)
							selectedPort.Tariff = newTariff;
					}

					// Cancelling during this five-second wait throws, which the handlers below
					// absorb to end polling.
					await Task.Delay(5000, cancelUpdatePortData.Token);
				}
			}
			catch (TaskCanceledException)
			{
				
			}
			catch (OperationCanceledException)
			{
				
			}
			catch (Exception e)
			{
				// Any other failure is reported and stops polling.
				Crashes.TrackError(e);
			}
		}
	}
}
