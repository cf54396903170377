/*
 * Exposes the active language for a header view. The constructor maps the given culture through
 * LanguagesUtil and stores the result through CurrentLanguages, so later assignments notify
 * bindings.
 */
using System.ComponentModel;
using ap.installer.Localization;
using ap.installer.Utils;

namespace ap.installer.UI
{
    public class LanguageSelectionHeaderViewModel : INotifyPropertyChanged
    {
        private string culture;

        public LanguageSelectionHeaderViewModel(string culture)
        {
            SetLanguage(culture);
        }

        /// <summary>
        /// The setter raises PropertyChanged here too, but no handler can be attached yet during
        /// construction.
        /// </summary>
        private void SetLanguage(string culture)
        {
            CurrentLanguages = LanguagesUtil.GetCurrentCultureCode(culture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CurrentLanguages
        {
            get { return culture; }
            set
            {
                culture = value;
                NotifyPropertyChanged("CurrentLanguages");
            }
        }

        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
