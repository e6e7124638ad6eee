/*
 * Sends one invoice, chosen by ID, through NavSyrorelManager once the window has loaded, and
 * reports the outcome in message boxes. The load handler queues the send on the dispatcher. Each
 * outcome path marks the status text as done and closes the window. Set ID before showing the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using navonline.syrorel.Managers;
using navonline.wpf.Classes;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for SendWindow.xaml
    /// </summary>
    public partial class SendWindow : Window
    {
        public int ID { get; set; }
        public string TranID { get; set; }

        public SendWindow()
        {
            InitializeComponent();
        }

        private void sendInvoice()
        {
            System.Threading.Thread.Sleep(500);
            try
            {
                var sendingResult = NavSyrorelManager.SendInvoice(ID);
                // This counts as a failure when there is no result, an error is reported, or the
                // transaction ID is empty; the branches below handle each case.
                if (sendingResult == null || sendingResult.ErrorResponse.IsAnyError || string.IsNullOrEmpty(sendingResult.TransactionID))
                {
                    MessageBox.Show("A beküldés sikertelen, nem kaptunk tranzakció ID-t vissza", "Figyelem", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    // A reported error is shown in detail in a modal ShowErrorWindow before this
                    // window closes.
                    if (sendingResult != null && sendingResult.ErrorResponse.IsAnyError)
                    {
                        var errorWindow = new ShowErrorWindow();
                        errorWindow.SetData(sendingResult.ErrorResponse);
                        errorWindow.ShowDialog();
                        Done();
                        Close();
                    }

                    if (sendingResult == null)
                    {
                        MessageBox.Show("Nem kaptunk visszatérési értéket, lehet nem lehet mégegyszer elküldeni", "Figyelem", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                        Close();
                        Done();
                    }

                    // The remaining failure: no error is reported, but no transaction ID came
                    // back.
                    if (sendingResult != null && !sendingResult.ErrorResponse.IsAnyError)
                    {
                        Done();
                        Close();
                    }
                }
                else
                {
                    MessageBox.Show("A beküldés megtörtént a Tranzakció ID:" + sendingResult.TransactionID + ", NE FELEDKEZZEN MEG a visszajelzés ellenörzéséről! Bezárhatja az ablakot", "Figyelem", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    Done();
                    Close();
                }
            }
            catch (Exception e)
            {
                // Any exception from the send or the dialogs goes to ExceptionHandler with a
                // context message and is reported as a failed send.
                e.ExceptionHandler("Hiba a számla beküldése közben");
                MessageBox.Show("A beküldés sikertelen, kérem a NAV Onlineszámla vezérlőpultról próbálja meg később beküldeni", "Figyelem",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                Done();
                Close();
            }



        }
        /// <summary>
        /// Swaps the in-progress text for the done text, then calls DispatcherHelper.ForceUIUpdate,
        /// since the UI thread is still inside sendInvoice.
        /// </summary>
        private void Done()
        {
            txtFolyamatban.Visibility = Visibility.Collapsed;
            txtkesz.Visibility = Visibility.Visible;
            DispatcherHelper.ForceUIUpdate();
        }

        private void SendWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // BeginInvoke lets the Loaded handler return at once; sendInvoice runs later on the
            // same UI thread, so its dialogs and Close need no marshaling.
            Dispatcher.BeginInvoke(new Action(() => sendInvoice()));
        }
    }
}
