using System;
using System.Diagnostics;

namespace ap.installer.Utils
{
    public class BrowserNavigator
    {
        // navigate to user's default browser with url
        public static void Navigate(string url)
        {
            try 
            {
                // Failures are swallowed so a broken link never crashes the window.
                Process.Start(url);
            }
            catch (System.Exception) { }                       
        }
    }
}
