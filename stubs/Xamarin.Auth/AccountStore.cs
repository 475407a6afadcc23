// Stand-in for Xamarin.Auth's AccountStore on Android: accounts kept in a JSON file in the app's files folder (called members only).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Auth
{
    /// <summary>
    /// Accounts by service id, in files/accounts.json under the data folder, so they last across
    /// restarts. An account is identified by its username within a service.
    /// </summary>
    public class AccountStore
    {
        private class StoredCookie
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string Domain { get; set; }
            public string Path { get; set; }
        }

        private class StoredAccount
        {
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
            public List<StoredCookie> Cookies { get; set; }
        }

        private static readonly object fileLock = new object();
        private readonly string path;
        private readonly string password;

        private AccountStore(Context context, string password)
        {
            // Accounts are written to this file as plain JSON; Xamarin.Auth on Android keeps them
            // in a keystore file that it opens with the password.
            path = Path.Combine(context.FilesDir.AbsolutePath, "accounts.json");
            this.password = password;
        }

        /// <summary>Opens the store; the password is kept as given.</summary>
        public static AccountStore Create(Context context, string password)
        {
            return new AccountStore(context, password);
        }

        public Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            lock (fileLock)
            {
                var accounts = Load().TryGetValue(serviceId, out var list) ? list.Select(ToAccount).ToList() : new List<Account>();
                return Task.FromResult(accounts);
            }
        }

        /// <summary>Adds the account, or replaces the one with the same username.</summary>
        public void Save(Account account, string serviceId)
        {
            lock (fileLock)
            {
                var all = Load();
                if (!all.TryGetValue(serviceId, out var list))
                {
                    all[serviceId] = list = new List<StoredAccount>();
                }
                list.RemoveAll(a => a.Username == account.Username);
                list.Add(FromAccount(account));
                File.WriteAllText(path, JsonSerializer.Serialize(all));
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (fileLock)
            {
                var all = Load();
                if (all.TryGetValue(serviceId, out var list) && list.RemoveAll(a => a.Username == account.Username) > 0)
                {
                    File.WriteAllText(path, JsonSerializer.Serialize(all));
                }
            }
        }

        public Task SaveAsync(Account account, string serviceId)
        {
            Save(account, serviceId);
            return Task.CompletedTask;
        }

        public Task DeleteAsync(Account account, string serviceId)
        {
            Delete(account, serviceId);
            return Task.CompletedTask;
        }

        private Dictionary<string, List<StoredAccount>> Load()
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, List<StoredAccount>>>(File.ReadAllText(path))
                : new Dictionary<string, List<StoredAccount>>();
        }

        private static StoredAccount FromAccount(Account account)
        {
            return new StoredAccount
            {
                Username = account.Username,
                Properties = account.Properties,
                Cookies = account.Cookies.GetAllCookies().Select(c => new StoredCookie { Name = c.Name, Value = c.Value, Domain = c.Domain, Path = c.Path }).ToList(),
            };
        }

        private static Account ToAccount(StoredAccount stored)
        {
            var cookies = new CookieContainer();
            foreach (var c in stored.Cookies ?? new List<StoredCookie>())
            {
                cookies.Add(new Cookie(c.Name, c.Value, c.Path, c.Domain));
            }
            return new Account(stored.Username, stored.Properties, cookies);
        }
    }
}
