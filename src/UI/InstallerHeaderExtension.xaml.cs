/*
 * Code-behind for a header extension control that only loads its XAML layout and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallerHeaderExtension.xaml
    /// </summary>
    public partial class InstallerHeaderExtension : UserControl
    {
        public InstallerHeaderExtension()
        {
            InitializeComponent();

            
        }

       
    }
}
