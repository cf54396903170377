/*
 * Builds the thank-you URL from a StringUtils template by substituting the partner and campaign
 * kept in DataCollector, so a step that sets them must run first. A browser switch on the command
 * line launches that browser's executable with the URL as its argument. Without a switch, the URL
 * goes to BrowserNavigator.
 */
using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Opens the thank-you page with the partner and campaign filled in, in the browser picked by
    /// tyff/tyie/tych/tyed, or in the default browser with only thankyou.
    /// </summary>
    internal class LaunchThankYouPageStep : IInstallationStep
    {
        private readonly string[] _args;

        public LaunchThankYouPageStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "LaunchThankYouPageStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Launching thank you page ...", false);
        }

        public void Perform()
        {
            try
            {
                // Every occurrence of each placeholder is replaced. A null Partner or Campaign
                // removes its placeholder, e.g. a template part p=[PARTNER] becomes p=.
                string url = StringUtils.ThankyouURL
                    .Replace("[PARTNER]", CommunicationUtils.DataCollector.Partner)
                    .Replace("[CAMPAIGN]", CommunicationUtils.DataCollector.Campaign);

                var cmd = new CmdLineArgs(_args);
                // Switches are checked in a fixed order, so when several are given the first match
                // wins: tyff together with tych opens the Firefox executable.
                string browserExe = cmd.CheckArg("tyff") ? StringUtils.FirefoxEXEName
                    : cmd.CheckArg("tyie") ? StringUtils.IexploreEXEName
                    : cmd.CheckArg("tych") ? StringUtils.ChromeEXEName
                    : cmd.CheckArg("tyed") ? StringUtils.MsEdgeEXEName
                    : null;

                if (browserExe != null)
                {
                    // WaitForExit is false, so the installer carries on while the browser stays
                    // open.
                    new ExecuteCommandStep(browserExe, url) { WaitForExit = false }.Perform();
                }
                else
                {
                    BrowserNavigator.Navigate(url);
                }
            }
            catch (ap.installer.Exception.ExecuteCommandException exc)
            {
                exc.Step = this;
                throw;
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.ExecuteCommandException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Thank you page has been launched", true);
        }
    }
}
