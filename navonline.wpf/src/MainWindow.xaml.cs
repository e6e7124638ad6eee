/*
 * Opens the main window with a new MainWindowViewModel as the DataContext for its XAML bindings.
 */
using System.Windows;
using navonline.wpf.Viewmodels;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
        }
    }
}
