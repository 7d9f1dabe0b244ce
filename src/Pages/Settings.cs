/*
 * Settings page; its constructor hands the update button and version label to UpdaterLauncher.
 */
using System.Windows.Controls;

namespace Lan.Pages
{
    public partial class Settings : Page
    {
        public Settings()
        {
            InitializeComponent();
            new UpdaterLauncher(BUpdate, VersionLauncherLabel);
        }
    }
}
