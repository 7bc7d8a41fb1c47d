// Stand-in for Zenmetor.Plugins.AWebview: an in-game web view; here the page goes to Application.OpenURL.
using UnityEngine;

namespace Zenmetor.Plugins.AWebview
{
    public static class Webview
    {
        public static void Open(string url)
        {
            Application.OpenURL(url);
        }
    }
}
