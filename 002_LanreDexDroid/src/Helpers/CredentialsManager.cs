/*
 * Keeps the signed-in user's login and cookies, and a separate guest session's cookies, as
 * accounts in the Xamarin.Auth store. A property key tells the two apart: "General" marks the user
 * account and "Guest" the guest one. Saving deletes any existing account of that kind first, so at
 * most one of each is stored. The property getters block on the async lookup through .Result.
 */
using Android.App;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using LanreDex.Helpers;
using Xamarin.Auth;

namespace LanreDex.Droid.Helpers
{
    public class CredentialsManager : ICredentialsManager
    {
        /// <summary>
        /// Public so that CardsManager opens the store with the same password.
        /// </summary>
        public static readonly string Password = "<account-store-password>";
        private const string SecurityDataId = "<security-data-id>";

        /// <summary>
        /// Null when no user account is stored.
        /// </summary>
        string ICredentialsManager.Login => GetAccount().Result?.Username;

        CookieContainer ICredentialsManager.Cookies => GetAccount(false).Result?.Cookies;

        CookieContainer ICredentialsManager.GuestCookies => GetAccount(true).Result?.Cookies;

        async Task ICredentialsManager.SaveCredentials(string login, CookieContainer cookies)
        {
            // A blank login saves nothing and leaves any stored user account as it is.
            if (!string.IsNullOrWhiteSpace(login))
            {
                var account = await GetAccount();
                if (account != null)
                {
                    var app = Application.Context;
                    var accountStore = AccountStore.Create(app, Password);
                    await accountStore.DeleteAsync(account, SecurityDataId);
                }
                // The "General" property is what GetAccount searches for later, so it must be set
                // for the login to be found again.
                var savedAccount = new Account(login, new Dictionary<string, string> { { "General", "true" } }, cookies);
                await AccountStore.Create(Application.Context, Password).SaveAsync(savedAccount, SecurityDataId);
            }
        }

        async Task ICredentialsManager.SaveGuestCredentials(CookieContainer cookies)
        {
            var account = await GetAccount(true);
            if (account != null)
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, Password);
                await accountStore.DeleteAsync(account, SecurityDataId);
            }
            // Guest accounts always use the username "Guest".
            var savedAccount = new Account("Guest", new Dictionary<string, string> { { "Guest", "true" } }, cookies);
            await AccountStore.Create(Application.Context, Password).SaveAsync(savedAccount, SecurityDataId);
        }

        async Task ICredentialsManager.DeleteCookies()
        {
            var account = await GetAccount();
            if (account != null)
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, Password);
                await accountStore.DeleteAsync(account, SecurityDataId);
                // The account is rebuilt with the same username and properties but no cookies, so
                // the login is kept while the session is dropped.
                var newAccount = new Account(account.Username, account.Properties, null);
                await AccountStore.Create(Application.Context, Password).SaveAsync(newAccount, SecurityDataId);
            }
        }

        async Task ICredentialsManager.DeleteGuestCookies()
        {
            var account = await GetAccount(true);
            if (account != null)
            {
                var app = Application.Context;
                var accountStore = AccountStore.Create(app, Password);
                await accountStore.DeleteAsync(account, SecurityDataId);
                var newAccount = new Account(account.Username, account.Properties, null);
                await AccountStore.Create(Application.Context, Password).SaveAsync(newAccount, SecurityDataId);
            }
        }

        private async Task<Account> GetAccount(bool isGuest = false)
        {
            var app = Application.Context;
            var accounts = await AccountStore.Create(app, Password).FindAccountsForServiceAsync(SecurityDataId);
            try
            {
                // isGuest picks which marker property to search for. The default finds the user
                // account.
                var key = isGuest ? "Guest" : "General";
                return accounts?.Find(account => account.Properties.ContainsKey(key));
            }
            catch
            {
                return null;
            }
        }
    }
}
