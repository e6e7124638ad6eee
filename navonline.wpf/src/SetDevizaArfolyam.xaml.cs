using System;
using System.Windows;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for SetDevizaArfolyam.xaml
    /// </summary>
    public partial class SetDevizaArfolyam : Window
    {
        public decimal Arfolyam { get; set; }
        public bool ResultOK { get; set; }

        public SetDevizaArfolyam()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Parsing follows the current culture. Text that does not parse leaves the dialog open,
        /// to be corrected or cancelled.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Decimal.TryParse(arfolyam.Text.Trim(), out var rate))
            {
                Arfolyam = rate;
                ResultOK = true;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ResultOK = false;
            Close();
        }
    }
}
