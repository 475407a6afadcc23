/*
 * Forwards card operations to the platform ICardsManager from Xamarin's DependencyService, passing
 * the CustomerData given at construction into every call. The Cards and MainCardNumber getters
 * block on the returned tasks and give null when the service returns no task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using LanreDex.Models;
using Xamarin.Forms;

namespace LanreDex.Services
{
    public class CardsManager
    {
        private CustomerData customerData;
        private ICardsManager cardsManager;

        public CardsManager(CustomerData customerData)
        {
            this.customerData = customerData;
            cardsManager = DependencyService.Get<ICardsManager>();
        }

        public IReadOnlyList<Card> Cards
        {
            // Reading Result blocks the calling thread until the service's task completes.
            get => cardsManager.GetCards(customerData)?.Result;
        }

        public string MainCardNumber
        {
            get => cardsManager.GetMainCardNumber(customerData)?.Result;
            set => SetMainCardNumber(value);
        }

        public async Task AddCard(Card card) => await cardsManager.AddCard(customerData, card);

        public async Task RemoveCard(Card card) => await cardsManager.RemoveCard(customerData, card);

        /// <summary>
        /// The setter goes through this async void method, so callers cannot await the update or
        /// see its errors.
        /// </summary>
        private async void SetMainCardNumber(string value) => await cardsManager.SetMainCardNumber(customerData, value);
    }
}
