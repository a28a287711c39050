// Stand-in for the Steam overlay (Steamworks platform service): Steam is not running here, so each page request is
// recorded and the page goes to the browser instead.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamOverlay
    {
        public static readonly List<string> Requests = new List<string>();

        public static void OpenWebPage(string url)
        {
            Requests.Add(url);
            UnityEngine.Application.OpenURL(url);
        }
    }
}
