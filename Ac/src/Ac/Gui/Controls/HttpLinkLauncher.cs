using System.Diagnostics;

namespace Ac.Gui.Controls
{
    /// <summary>
    /// Opens a web link (help pages, updates) in the user's default browser.
    /// </summary>
    public static class HttpLinkLauncher
    {
        public static void OpenLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
