/*
 * Starts the application by running base startup, then creating and showing the main window in
 * code.
 */
using System.Windows;
using PerkForgeAssistantLite.UI;

namespace PerkForgeAssistantLite
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        }
    }
}
