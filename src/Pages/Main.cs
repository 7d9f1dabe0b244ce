/*
 * Code-behind for the home page that MainWindow shows in its frame.
 */
using System.Windows.Controls;

namespace Lan.Pages
{
    public partial class Main : Page
    {
        public Main()
        {
            InitializeComponent();
        }
    }
}
