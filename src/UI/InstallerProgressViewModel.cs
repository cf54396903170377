/*
 * Holds the progress text for data binding, raising PropertyChanged on each assignment so that a
 * bound view refreshes the message.
 */
using System.ComponentModel;

namespace ap.installer.UI
{
    public class InstallerProgressViewModel : INotifyPropertyChanged
    {
        private string progressMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProgressMessage
        {
            get { return progressMessage; }
            set 
            { 
                progressMessage = value;
                NotifyPropertyChanged("ProgressMessage");
            }
        }

        protected void NotifyPropertyChanged(string property)
        {
            // With no subscribers the event is null, so the setter only stores the value.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
