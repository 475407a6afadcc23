/*
 * Declares stored sign-in state. OnStart uses Cookies when Login is set and GuestCookies
 * otherwise, and the interface provides save and delete operations for each kind.
 */
using System.Net;
using System.Threading.Tasks;

namespace LanreDex.Helpers
{
    public interface ICredentialsManager
    {
        string Login { get; }
        CookieContainer Cookies { get; }
        CookieContainer GuestCookies { get; }
        Task SaveCredentials(string login, CookieContainer cookies);
        Task SaveGuestCredentials(CookieContainer cookies);
        Task DeleteCookies();
        Task DeleteGuestCookies();
    }
}
