/*
 * Supplies the homepage and search-engine choices along with the current selections for binding.
 * The constructor seeds the three selections from the process command line, falling back to 1, 1
 * and 0 when an argument is absent. The option tables are static and keyed by string codes, while
 * the selections are ints, so matching a selection to a table entry is left to the caller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ap.installer.Utils;

namespace ap.installer.UI
{
    public class InstallerSelectionsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys are string codes and values are display text; the same static instance is shared by
        /// every view model and returned by GetHomepages.
        /// </summary>
        public static Dictionary<string, string> HomepageSelections = new Dictionary<string, string>
                                                  {
                                                       {"11", "CalmeVik SecureSearch"},
                                                       {"1", "Bing®"},
                                                       {"2", "Yahoo!"},
                                                       {"4", "Yandex"},
                                                       {"0", "Keep my current settings"}
                                                       
                                                  };
        
        /// <summary>
        /// Same shape as the homepage table, but the first entry uses a different code, so a code
        /// valid for one table need not be valid for the other.
        /// </summary>
        public static Dictionary<string, string> SearchSelections = new Dictionary<string, string>
                                                  {
                                                       {"7", "CalmeVik SecureSearch"},
                                                       {"1", "Bing®"},
                                                       {"2", "Yahoo!"},
                                                       {"4", "Yandex"},
                                                       {"0", "Keep my current settings"}
                                                  };
       
        /// <summary>
        /// The defaults here are overwritten in the constructor; 1 is a key present in both tables.
        /// </summary>
        private int homepageselection = 1;
        private int searchselection = 1;
        private int skipConsent = 0; 
        
        public InstallerSelectionsViewModel()
        {
            // build the cmdline args here instead of in App main to avoid having to relay them between the class layers 
            string[] args = System.Environment.GetCommandLineArgs();
            // Parsing happens on every construction, so each instance reflects the same process
            // arguments.
            CmdLineArgs cla = new CmdLineArgs(args);

            HomePageSelection = cla.CheckArg("homepage") ? cla.GetIntArgValue("homepage") : 1; // default bing until default changes
            SearchSelection = cla.CheckArg("search") ? cla.GetIntArgValue("search") : 1;
            // When "consent" is not passed, the value is 0, which matches the field's initial
            // value.
            SkipConsent = cla.CheckArg("consent") ? cla.GetIntArgValue("consent") : 0;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public static Dictionary<string, string> GetHomepages()
        {
            return HomepageSelections;
        }

        public static Dictionary<string, string> GetSearchEngines()
        {
            return SearchSelections;
        }

        public int HomePageSelection
        {
            get { return homepageselection; }
            set
            {
                homepageselection = value;
                NotifyPropertyChanged("HomePageSelection");
            }
        }

        public int SearchSelection
        {
            get { return searchselection; }
            set
            {
                searchselection = value;
                NotifyPropertyChanged("SearchSelection");
            }
        }

        /// <summary>
        /// Unlike the other selections, this setter raises no PropertyChanged event, so bound views
        /// won't see later changes.
        /// </summary>
        public int SkipConsent
        {
            get { return skipConsent; }
            set
            {
                skipConsent = value;
            }
        }

        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
