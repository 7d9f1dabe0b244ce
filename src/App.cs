using System.Windows;

namespace Lan
{
    public partial class App : Application
    {
    }
}
