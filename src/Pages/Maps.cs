/*
 * Code-behind for the maps page that MainWindow shows in its frame.
 */
using System.Windows.Controls;

namespace Lan.Pages
{
    public partial class Maps : Page
    {
        public Maps()
        {
            InitializeComponent();
        }

    }
}
