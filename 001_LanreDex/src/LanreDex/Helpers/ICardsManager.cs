/*
 * Declares card storage tied to a customer: listing cards, reading and setting the main card
 * number, and adding or removing cards, all asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanreDex.Models;
using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Helpers
{
    public interface ICardsManager
    {
        Task<IReadOnlyList<Card>> GetCards(CustomerData customerData);
        Task<string> GetMainCardNumber(CustomerData customerData);
        Task SetMainCardNumber(CustomerData customerData, string cardNumber);
        Task AddCard(CustomerData customerData, Card card);
        Task RemoveCard(CustomerData customerData, Card card);
    }
}
