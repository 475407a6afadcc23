/*
 * Gives the URL of the map web page bundled in the app's assets folder.
 */
using System;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Helpers;
using Xamarin.Forms;

namespace LanreDex.Droid.Helpers
{
    public class MapSiteUrl : IMapSiteUrl
    {
        string IMapSiteUrl.GetUrl()
        {
            return "file:///android_asset/MapSite/Index.html";
        }
    }
}
