/*
 * A user control in which the close button and the header's close button both close the
 * application's main window, while the header's minimize button minimizes the window hosting the
 * control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for MultipleInstanceError.xaml
    /// </summary>
    public partial class MultipleInstanceError : UserControl
    {
        public MultipleInstanceError()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because that call assigns the named
            // DialogHeader element.
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void CloseButton_Click(Object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_CloseButtonClicked(Object sender, EventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_MinimizeButtonClicked(Object sender, EventArgs e)
        {
            // Minimizes the window hosting this control, which need not be the main window closed
            // above.
            Window wnd = Window.GetWindow(this);
            wnd.WindowState = WindowState.Minimized;
        }
    }
}
