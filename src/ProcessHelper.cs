/*
 * Opens a URL in the default browser. It tries Process.Start on the URL first and, if that throws,
 * falls back to the platform's own opener.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TelroVo.OneClick.Connector
{
    internal static class ProcessHelper
    {
        public static Process OpenBrowser(string url)
        {
            try
            {
                return Process.Start(url);
            }
            catch
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // cmd treats ^, &, |, < and > as special, and the query contains several &, so
                    // each is prefixed with ^. The ^ characters are doubled first so that the
                    // carets added afterwards are not escaped again.
                    url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                    return Process.Start(new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return Process.Start("xdg-open", url);
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return Process.Start("open", url);
                }

                // On any other platform the original failure is rethrown.
                throw;
            }
        }
    }
}
