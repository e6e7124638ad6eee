/*
 * Shows the info window, with its view bound to a new InfoWindowViewModel created once the XAML
 * components are loaded.
 */
using System.Windows;
using navonline.wpf.Viewmodels;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
            DataContext = new InfoWindowViewModel();
        }
    }
}
