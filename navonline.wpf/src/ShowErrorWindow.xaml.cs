/*
 * Displays a NAV general error response: the caller creates the window, passes the response to
 * SetData, then shows it.
 */
using System.Windows;
using navonline.core.NAVClasses;
using navonline.wpf.Viewmodels;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for ShowErrorWindow.xaml
    /// </summary>
    public partial class ShowErrorWindow : Window
    {
        public ShowErrorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before showing the window, since the view's bindings rely on the view model
        /// set here.
        /// </summary>
        public void SetData(GeneralErrorResponse errorResponse)
        {
            DataContext = new ShowErrorWindowViewModel(errorResponse);
        }
    }
}
