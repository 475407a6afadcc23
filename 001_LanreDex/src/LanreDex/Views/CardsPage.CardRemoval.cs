/*
 * Deletes a bank card after the user confirms: it removes the card from the in-memory list and
 * from the cards manager, picks a new main card if needed, rebinds the list, then sets the
 * visibility of the empty-state and edit controls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LanreDex.Models;
using LanreDex.Services;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using LanreDex.Helpers;

namespace LanreDex.Views
{
    public partial class CardsPage : ContentPage
    {
		async void Handle_Tapped(object sender, System.EventArgs e)
		{
			var answer = await DisplayAlert(null, LanreDex.Res.BankCardsResource.DeleteCard + "?", LanreDex.Res.BankCardsResource.Yes, LanreDex.Res.BankCardsResource.No);

			if (answer)
			{
				// The tapped Grid's BindingContext must be a Card, or this cast throws.
				var card = (Card)((Grid)sender).BindingContext;
				// Cards are matched by Number; if none matches, FindIndex returns -1 and RemoveAt
				// throws.
				App.Cards.RemoveAt(App.Cards.FindIndex(someCard => someCard.Number == card.Number));

				await App.CardsManager.RemoveCard(card);

				if(card.IsMain)	
                {
					// The first remaining card becomes main, kept in step in both the Card static
					// and the manager.
					if (App.Cards.Count > 0) 
                    {
						Card.MainCardNumber = App.Cards[0].Number;
						App.CardsManager.MainCardNumber = Card.MainCardNumber;
					}
                    else 
                    {
						SecureLabel.IsVisible = true;
						Card.MainCardNumber = string.Empty;
						App.CardsManager.MainCardNumber = Card.MainCardNumber;
					}
				}	
				// The JSON round trip builds a new list of new Card objects, so the ListView gets
				// a fresh ItemsSource, and App.Cards then refers to that same list.
				ListViewCards.ItemsSource = JsonConvert.DeserializeObject<List <Card>> (JsonConvert.SerializeObject(App.Cards));
				App.Cards = (List <Card>)ListViewCards.ItemsSource;
			}

			// These run even when the user declines, refreshing the controls from the current
			// count.
			StackNoCards.IsVisible = App.Cards == null || App.Cards.Count == 0;
			CardImage.IsVisible = App.Cards == null || App.Cards.Count == 0;
			CardScrollView.IsVisible = App.Cards.Count != 0;
			EditButton.IsVisible = App.Cards.Count != 0;
			EditButton.IsEnabled = App.Cards.Count != 0;
		}

		// The cross on a row of the CardRowTemplate removes the row's card.
		void RemoveCell_Tapped(object sender, System.EventArgs e)
		{
			// The handler is async void, so the call returns at its first await.
			Handle_Tapped(sender, e);
		}

		private sealed partial class CardRowTemplate
		{
			internal CardsPage root;
		}
	}
}
