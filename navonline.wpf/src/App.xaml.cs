using System.Linq;
using System.Windows;
using navonline.core;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// With an invoice code on the command line, as the invoicing system starts it, only that
        /// invoice is sent; otherwise the main window opens.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            new Utils();
            var id = e.Args.FirstOrDefault(p => int.TryParse(p, out _));
            if (id != null)
            {
                new SendWindow { ID = int.Parse(id) }.Show();
            }
            else
            {
                new MainWindow().Show();
            }
        }
    }
}
