/*
 * Confirmation window: the Yes button raises YesButtonClicked and then closes it, while the No
 * button and the close control only close it and raise nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for CloseDialog.xaml
    /// </summary>
    public partial class CloseDialog : Window
    {
        public delegate void ButtonClickedEventHandler(object sender, EventArgs e);
        public event ButtonClickedEventHandler YesButtonClicked;
        
        public CloseDialog()
        {
            InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers run before Close, while the dialog is still open; the null check skips
            // raising the event when nothing has subscribed.
            if(YesButtonClicked!=null) YesButtonClicked(this, e);
            this.Close();
        }
    }
}
