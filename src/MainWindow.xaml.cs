using System.Windows;
using System.Windows.Controls;

namespace ap.installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Plain window with an empty grid and no logic of its own.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
