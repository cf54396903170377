using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallerHeader.xaml
    /// </summary>
    public partial class InstallerHeader : UserControl
    {
        /// <summary>
        /// Title bar with close and minimize images. Clicks are passed on as events for the hosting
        /// page to handle.
        /// </summary>
        public InstallerHeader()
        {
            InitializeComponent();
        }

        public void CloseButton_Click(object sender, MouseButtonEventArgs e)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null delegate. Raised with the header as sender.
            ButtonClickedEventHandler handler = CloseButtonClicked;
            if (handler != null)
                handler(this, e);
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonClickedEventHandler handler = MinimizeButtonClicked;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Event that is fired when the close button has been clicked by the user
        /// </summary>
        public event ButtonClickedEventHandler CloseButtonClicked;
        public event ButtonClickedEventHandler MinimizeButtonClicked;
        public delegate void ButtonClickedEventHandler(object sender, EventArgs e);
    }
}
