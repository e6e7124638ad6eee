using System.Windows;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for InprogressWindow.xaml
    /// </summary>
    public partial class InprogressWindow : Window
    {
        /// <summary>
        /// A fixed-size progress screen with no state or logic of its own.
        /// </summary>
        public InprogressWindow()
        {
            InitializeComponent();
        }
    }
}
