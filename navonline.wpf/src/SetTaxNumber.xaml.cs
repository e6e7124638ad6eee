/*
 * A dialog that asks for a tax number. OK stores the trimmed text in taxnum and sets ResultOK,
 * Cancel clears ResultOK, and the caller reads both after Close.
 */
using System.Windows;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for SetTaxNumber.xaml
    /// </summary>
    public partial class SetTaxNumber : Window
    {
        public string taxnum { get; set; }
        public bool ResultOK { get; set; }

        public SetTaxNumber()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            taxnum = taxnumber.Text.Trim();
            ResultOK = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ResultOK = false;
            Close();
        }
    }
}
