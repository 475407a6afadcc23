/*
 * Keeps a customer's payment cards and their chosen main card number in the encrypted Xamarin.Auth
 * account store. Each customer has one account whose username is the email plus "_Data" and whose
 * "Password" property must match the customer's password. Inside it, each card is a
 * "Card_{number}" property holding the card as JSON, next to a "Main_card_number" property. Every
 * write finds the account through GetAccount, deletes the stored copy, edits its properties and
 * saves it again. Reads give null when no matching account exists.
 */
using Android.App;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using LanreDex.Models;
using Xamarin.Auth;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LanreDex.Droid.Helpers
{
    public class CardsManager : ICardsManager
    {
        private const string SecurityDataId = "<security-data-id>";

        async Task<IReadOnlyList<Card>> ICardsManager.GetCards(CustomerData customerData)
        {
            var account = await GetAccount(customerData);
            // Matches "Card_1234" but not "Main_card_number", which begins with "Main", so only
            // card entries are returned.
            var cards = account?.Properties.Where(value => value.Key.StartsWith("Card"));

            return cards?.Select(card => JsonConvert.DeserializeObject<Card>(card.Value))?.ToList();
        }

        async Task<string> ICardsManager.GetMainCardNumber(CustomerData customerData)
        {
            var account = await GetAccount(customerData);
                
            var mainCardNumber = account?.Properties.FirstOrDefault(card => card.Key == "Main_card_number");

            return mainCardNumber?.Value;
        }

        async Task ICardsManager.SetMainCardNumber(CustomerData customerData, string cardNumber)
        {
            var account = await GetAccount(customerData);
            if (account != null)
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, CredentialsManager.Password);
                // This method uses the synchronous Delete and Save, unlike the other writers, and
                // does nothing when the customer has no account yet.
                accountStore.Delete(account, SecurityDataId);

                // Dictionary.Add throws on a duplicate key, so any existing entry is removed
                // first.
                if (account.Properties.ContainsKey("Main_card_number"))
                {
                    account.Properties.Remove("Main_card_number");
                }
                account.Properties.Add("Main_card_number", cardNumber);

                accountStore.Save(account, SecurityDataId);
            }
        }

        async Task ICardsManager.AddCard(CustomerData customerData, Card card)
        {
            var account = await GetAccount(customerData);
            if (account == null)
            {
                // The first card creates the account, starting with an empty main card number and
                // no cookies.
                account = new Account(customerData.Email + "_Data", new Dictionary<string, string> { { "Password", customerData.Password }, { "Main_card_number", string.Empty } }, null);
            }
            else
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, CredentialsManager.Password);
                await accountStore.DeleteAsync(account, SecurityDataId);
            }

            // Re-adding a card with the same number replaces its JSON, so there is at most one
            // entry per card number.
            if (account.Properties.ContainsKey($"Card_{card.Number}"))
            {
                account.Properties.Remove($"Card_{card.Number}");
            }
            account.Properties.Add($"Card_{card.Number}", JsonConvert.SerializeObject(card));

            await AccountStore.Create(Application.Context, CredentialsManager.Password).SaveAsync(account, SecurityDataId);
        }

        async Task ICardsManager.RemoveCard(CustomerData customerData, Card card)
        {
            var account = await GetAccount(customerData);
            if (account != null)
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, CredentialsManager.Password);
                await accountStore.DeleteAsync(account, SecurityDataId);

                // Removing a number that is not stored does not throw, so the account is saved
                // back unchanged.
                account.Properties.Remove($"Card_{card.Number}");

                await AccountStore.Create(Application.Context, CredentialsManager.Password).SaveAsync(account, SecurityDataId);                
            }            
        }

        private async Task<Account> GetAccount(CustomerData customerData)
        {
            var app = Application.Context;
            var accounts = await AccountStore.Create(app, CredentialsManager.Password).FindAccountsForServiceAsync(SecurityDataId);
            try
            {
                // An account with no "Password" property makes the indexer throw
                // KeyNotFoundException inside Find, and the catch turns this into null for the
                // whole search.
                return accounts?.Find(account => account.Username == customerData.Email + "_Data" && account.Properties?["Password"] == customerData.Password);
            }
            catch
            {
                return null;
            }
        }
    }
}
