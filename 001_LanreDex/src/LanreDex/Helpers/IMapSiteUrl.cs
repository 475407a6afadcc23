/*
 * Declares a platform service that supplies a map site URL.
 */
namespace LanreDex.Helpers
{
    public interface IMapSiteUrl
    {
        string GetUrl();
    }
}
