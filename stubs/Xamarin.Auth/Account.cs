// Stand-in for Xamarin.Auth's Account (called members only).
using System.Collections.Generic;
using System.Net;

namespace Xamarin.Auth
{
    /// <summary>A named account with string properties and its cookies.</summary>
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties, CookieContainer cookies)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
            Cookies = cookies ?? new CookieContainer();
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }

        public CookieContainer Cookies { get; }
    }
}
