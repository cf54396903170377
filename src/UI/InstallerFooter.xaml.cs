using System.Windows;
using System.Windows.Controls;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallerFooter.xaml
    /// </summary>
    public partial class InstallerFooter : UserControl
    {
        /// <summary>
        /// Layout only; the XAML defines a fixed 40-unit footer area.
        /// </summary>
        public InstallerFooter()
        {
            InitializeComponent();
        }
    }
}
