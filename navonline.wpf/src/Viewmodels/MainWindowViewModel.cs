/*
 * Drives the main window's invoice list. Items holds BizFej rows loaded from Dataprovider, and the
 * item commands act on SelectedItem. Commands that call NavSyrorelManager under an
 * InprogressWindow do so synchronously and close that window on both the success and the exception
 * path, reporting problems through UIHelper. Most commands that change stored data then call
 * ReloadData so the list shows what was stored. Properties are plain auto-properties, so change
 * notification is raised by hand after each assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Briberen.Core.Wpf.Wpf;
using navonline.core;
using navonline.core.NAVClasses;
using navonline.syrorel;
using navonline.syrorel.Managers;
using navonline.syrorel.data;
using navonline.wpf.Classes;

namespace navonline.wpf.Viewmodels
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for ShowOkItems; its value is passed to Dataprovider.GetList on every
        /// reload, so it decides which rows ReloadData fetches.
        /// </summary>
        private bool _showokitems = false;

        /// <summary>
        /// Replaced by each search; Bw_DoWork reports progress through this field, so it must still
        /// refer to the worker that is running.
        /// </summary>
        BackgroundWorker bw;
        public string WinTitle { get; set; }


        /// <summary>
        /// Replaced as a whole list rather than edited in place, with a property change raised
        /// after each assignment so the bound view picks up the new list.
        /// </summary>
        public List<BizFej> Items { get; set; }

        public BizFej SelectedItem { get; set; }

        public System.Windows.Input.ICommand SendInvoiceCommand { get; set; }

        public System.Windows.Input.ICommand CheckAllCommand { get; set; }

        public System.Windows.Input.ICommand CheckSingleCommand { get; set; }

        public System.Windows.Input.ICommand CheckTokenCommand { get; set; }

        public System.Windows.Input.ICommand InfoCommand { get; set; }

        public System.Windows.Input.ICommand SearchCommand { get; set; }

        public System.Windows.Input.ICommand ChangeVatNumber { get; set; }

        /// <summary>
        /// ProgressInfo, ProgressInfoText and InProgress are written by the search worker's
        /// handlers, which raise their change notifications explicitly.
        /// </summary>
        public int ProgressInfo { get; set; }

        public string ProgressInfoText { get; set; }

        public bool InProgress { get; set; }
        public System.Windows.Input.ICommand ShowAllCommand { get; set; }

        public bool ShowOkItems
        {
            get => _showokitems;
            // Every assignment reloads the list, even when the value is unchanged, and no change
            // notification is raised for ShowOkItems itself.
            set
            {
                _showokitems = value;
                ReloadData();
            }
        }

        public System.Windows.Input.ICommand GetInvoiceTransactionId { get; set; }

        public double ArfolyamWidth { get; set; }

        public MainWindowViewModel()
        {
            WinTitle = $"Online számlázó vezérlő pult - {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";

            // The first load is queued through SafeInvokeAsync instead of run inline, so the
            // constructor goes on to build the commands and run startupCheck without waiting for
            // the data.
            DispatcherHelper.SafeInvokeAsync(()=>ReloadData());

            this.SendInvoiceCommand = new RelayCommand(SendInvoiceExecute);
            this.CheckAllCommand = new RelayCommand(Checkall);
            this.CheckSingleCommand = new RelayCommand(CheckSingle);
            this.CheckTokenCommand = new RelayCommand(CheckToken);
            this.InfoCommand = new RelayCommand(InfoExecute);
            this.SearchCommand = new RelayCommand(SearchExecute);
            this.ShowAllCommand = new RelayCommand(ShowAllExecute);
            this.ChangeVatNumber = new RelayCommand(ChangeVatNumberExecute);
            this.GetInvoiceTransactionId = new RelayCommand(GetInvoiceTransactionIdExecute);
            startupCheck();
            // The exchange-rate column gets zero width, which hides it, when no currency is
            // configured, and 80 otherwise; the Trim call requires the settings lookup to return a
            // non-null string.
            ArfolyamWidth = string.IsNullOrEmpty(SettingsDataprovider.Get("devizanem").Trim())?0:80;
        }

        /// <summary>
        /// Checks the company settings by length only and gathers every failure, so the user sees
        /// all problems in one window rather than one dialog each.
        /// </summary>
        private void startupCheck()
        {
            List<string> lista = new List<string>();
            string cegado = SettingsDataprovider.Get("CEGADO");
            string cegbank = SettingsDataprovider.Get("CEGBANK");
            string cegirsz = SettingsDataprovider.Get("CEGIRSZ");
            // 17 fits two 8-digit groups joined by one hyphen, as in 12345678-12345678, and 26
            // fits three groups with two hyphens; the digits and hyphen positions themselves are
            // not checked.
            if (cegbank.Trim().Length != 17 && cegbank.Trim().Length != 26)
            {
                lista.Add("Hibás a cég bankszámlaszáma! Szabályosan 2x8 vagy 3x8 hosszú, és kötöjelekkel van elválasztva (rendszerparaméterek)");
            }
            // 13 is the 8-1-2 digit pattern plus two hyphens; any 13-character text passes.
            if (cegado.Trim().Length!=13)
            {
                lista.Add("Hibás a cég adószáma! Szabályosan 13 hosszú, és 12345678-1-12 formátumban kell megadni (rendszerparaméterek)");
            }
            if (cegirsz.Trim().Length != 4)
            {
                lista.Add("Hiányzik a cég irányítószáma vagy nem 4 jegyü (rendszerparaméterek)");
            }

            if (lista.Count>0)
            {
                UIHelper.MessageMulti(lista);
            }
            
        }

        private void ChangeVatNumberExecute(object o)
        {
            // GetVatNumber returns "*" on cancel, so only a confirmed value is saved, keyed by the
            // row's code, and the reload then shows the stored number.
            if (SelectedItem!=null)
            {
                string ujadoszam = UIHelper.GetVatNumber(SelectedItem.adoszam);
                if (ujadoszam != "*")
                {
                    //kaptam adószámot, elmentem
                    Dataprovider.SetAdoszam(SelectedItem.code, ujadoszam);
                    ReloadData();
                }
            }
        }

        private void ShowAllExecute(object o)
        {
            // Loads with the flag forced to true but leaves ShowOkItems unchanged, so the next
            // ReloadData, for example after any command, returns to the filtered list.
            try
            {
                this.Items = Dataprovider.GetList(true);
                this.OnPropertyChanged(() => this.Items);
            }
            catch (Exception e)
            {
                UIHelper.ExceptionHandler(e, "Hiba az adatok lekérdezése közben: ");
            }
        }

        /// <summary>
        /// Starts a fresh BackgroundWorker each time. DoWork runs on a pool thread, while
        /// ProgressChanged is raised through the synchronization context captured by
        /// RunWorkerAsync, so the progress properties are updated on the calling thread.
        /// </summary>
        private void SearchExecute(object o)
        {
            this.bw = new BackgroundWorker();
            this.ProgressInfo = 0;
            this.bw.DoWork += new DoWorkEventHandler(this.Bw_DoWork);
            this.bw.WorkerReportsProgress = true;
            this.bw.ProgressChanged+= BwOnProgressChanged;
            
            this.InProgress = true;
            this.OnPropertyChanged(() => InProgress);
            
            this.bw.RunWorkerAsync();
        }

        private void BwOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            this.ProgressInfo = progressChangedEventArgs.ProgressPercentage;
            // A report without a user state keeps the previous text, so ReportProgress(20) and the
            // loop below change only the percentage.
            if (progressChangedEventArgs.UserState != null)
            {
                this.ProgressInfoText = progressChangedEventArgs.UserState.ToString();
            }

            this.OnPropertyChanged(() => this.ProgressInfo);
            this.OnPropertyChanged(() => this.ProgressInfoText);
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker only simulates progress. After the opening reports it waits 1 s, steps
            // from 0 to 99 at 20 ms each, reports 100 with a final text and waits 1 s more, about
            // 4 s in all, and it loads no data.
            this.bw.ReportProgress(0, "Adatok betöltése folyamatban");
            this.bw.ReportProgress(20);
            this.bw.ReportProgress(0, "Feldolgozás folyamatban...");


            System.Threading.Thread.Sleep(1000);
            for (int i = 0; i < 100; i++)
            {
                System.Threading.Thread.Sleep(20);
                this.bw.ReportProgress(i);
            }

            this.bw.ReportProgress(100, "Kész");
            System.Threading.Thread.Sleep(1000);

            // InProgress is cleared as DoWork's last step, since no RunWorkerCompleted handler is
            // attached.
            this.InProgress = false;
            this.OnPropertyChanged(() => this.InProgress);
        }

        private void InfoExecute(object o)
        {
            InfoWindow w = new InfoWindow();
            w.ShowDialog();
        }

        private void CheckToken(object o)
        {
            // The progress window is non-modal, so this method can go on to the blocking token
            // request while it is displayed; it is closed before any result dialog.
            InprogressWindow iw = new InprogressWindow();
            iw.Show();

            try
            {
                var result = NavSyrorelManager.GetExchangetoken();
                iw.Close();
                // A response with IsAnyError opens the error window; otherwise the exchange token
                // is shown in the success message.
                if (result.ErrorResponse.IsAnyError)
                {
                    UIHelper.ShowError(result.ErrorResponse);
                }
                else
                {
                    MessageBox.Show("A teszt sikeres, a megadott technikai felhasználó adatok rendben vannak, TOKEN:"+result.ExchToken,"Információ",MessageBoxButton.OK,MessageBoxImage.Information);
                }

            }
            catch (Exception e)
            {
                iw.Close();
                UIHelper.ExceptionHandler(e, "Hiba a teszt közben");
            }
        }

        private void CheckSingle(object o)
        {
            // Only rows that already have a transaction ID can be queried; rows never sent get an
            // information message instead.
            if (SelectedItem != null && SelectedItem.navtranid!=null && !string.IsNullOrEmpty(SelectedItem.navtranid))
            {
                InprogressWindow iw = new InprogressWindow();
                iw.Show();

                try
                {
                    var result = NavSyrorelManager.QueryInvoiceState(SelectedItem.navtranid, SelectedItem.code);
                    iw.Close();
                    // Transport-level errors and invoice-level errors are reported separately, so
                    // both windows can appear one after the other for the same query.
                    if (result != null && result.ErrorResponse.IsAnyError)
                    {
                        UIHelper.ShowError(result.ErrorResponse);
                    }

                    if (result != null && (result.IsAnyInvoiceError || result.BusinessValidationMessages.Count>0))
                    {
                        // The invoice's own technical and business messages are copied into a new
                        // GeneralErrorResponse that replaces the one on result, so the error
                        // window can show them.
                        result.ErrorResponse = new GeneralErrorResponse() {TechnicalValidationMessages = result.TechnicalValidationMessages,BusinessValidationMessages = result.BusinessValidationMessages};
                        UIHelper.ShowError(result.ErrorResponse);
                    }

                    ReloadData();
                }
                catch (Exception e)
                {
                    iw.Close();
                    UIHelper.ExceptionHandler(e, "Hiba a státusz lekérdezése közben");
                }
            }
            else
            {
                MessageBox.Show("A tétel még nem volt beküldve, nincs értelme a státuszt lekérdezni", "Információ",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Checkall(object o)
        {
            InprogressWindow iw = new InprogressWindow();
            iw.Show();

            try
            {
                // This call returns a GeneralErrorResponse directly: null means nothing to report,
                // and any non-null response is shown whatever it contains, before the list
                // reloads.
                var result = NavSyrorelManager.QueryAllInvoiceState();
                iw.Close();
                if (result != null)
                {
                    UIHelper.ShowError(result);
                }
                ReloadData();
            }
            catch (Exception e)
            {
                iw.Close();
                UIHelper.ExceptionHandler(e, "Hiba a státusz lekérdezése közben");
            }
        }

        /// <summary>
        /// Both catch clauses hand over to ExceptionHandler and differ only by a trailing colon in
        /// the message; on failure, Items keeps its previous list.
        /// </summary>
        private void ReloadData()
        {
            try
            {
                this.Items = Dataprovider.GetList(ShowOkItems);
                this.OnPropertyChanged(() => this.Items);
            }
            catch (ApplicationException e)
            {
                UIHelper.ExceptionHandler(e, "Hiba az adatok lekérdezése közben");
            }
            catch (Exception e)
            {
                UIHelper.ExceptionHandler(e, "Hiba az adatok lekérdezése közben: ");
            }
        }

        private void SendInvoiceExecute(object o)
        {
            // Sending goes through up to three stages: a tax-number check, then a currency-rate
            // check, and only then the actual send.
            if (SelectedItem==null)return;

            // A blank tax number passes, and so does any row whose vatstatus is not 0; only a
            // non-blank number that fails Utils.isvatnumberok while vatstatus is 0 blocks the
            // send.
            if (!string.IsNullOrEmpty(SelectedItem.adoszam) && SelectedItem.adoszam.Trim().Length>0 && !Utils.isvatnumberok(SelectedItem.adoszam) && SelectedItem.vatstatus==0)
            {
                MessageBox.Show("Az adószám formátuma nem megfelelő, a beküldés nem lesz sikeres, kérem javítsa az adószám csere gomb segítségével", "Figyelem",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            string devnem = SettingsDataprovider.Get("devizanem");
            // With a currency configured, a rate below 1, such as 0 or 0.5, opens the rate dialog
            // instead of sending; after a valid rate is saved and the list reloaded, the user must
            // run the command again to send.
            if (!string.IsNullOrEmpty(devnem) && SelectedItem.devarfolyam<1)
            {
                MessageBox.Show("A deviza váltási egység nincs megadva vagy kisebb mint 1", "Figyelem",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                decimal arfolyam= UIHelper.ArfolyamCsere();
                // A cancelled dialog returns 0, which is rejected; 1 is accepted, as by the check
                // above.
                if (arfolyam >= 1)
                {
                    Dataprovider.SetArfolyam(SelectedItem.code, arfolyam);
                    ReloadData();
                }
            }
            else
            {
                InprogressWindow iw = new InprogressWindow();
                iw.Show();
                try
                {
                    // The send is keyed by the row's code; only a non-null result with IsAnyError
                    // opens the error window, and the list reloads after the send either way.
                    var result = NavSyrorelManager.SendInvoice(SelectedItem.code);
                    iw.Close();
                    if (result!=null && result.ErrorResponse.IsAnyError)
                    {
                            UIHelper.ShowError(result.ErrorResponse);
                    }

                    ReloadData();
                }
                catch (Exception e)
                {
                    iw.Close();
                    UIHelper.ExceptionHandler(e, "Hiba történt a küldés közben");
                }
            }
        }

        /// <summary>
        /// Looks up the invoice at NAV by its trimmed document number, so bizszam must be non-null.
        /// An empty result means not found, a missing or different local ID is overwritten with the
        /// returned one, and a matching ID needs no action.
        /// </summary>
        private void GetInvoiceTransactionIdExecute(object obj)
        {
            if (SelectedItem==null)return;
            //ezzel próbáljuk ki lekérdezni, hátha rajta van a NAV-n

            string tranid = NavSyrorelManager.QueryInvoiceData(SelectedItem.bizszam.Trim());
            if (!string.IsNullOrEmpty(tranid))
            {
                if (string.IsNullOrEmpty(SelectedItem.navtranid) || tranid != SelectedItem.navtranid)
                {
                    //javítjuk a tranzakt. azonosítót
                    Dataprovider.SetTransactionId(SelectedItem.code, tranid);

                    ReloadData();

                    MessageBox.Show("A számla a NAV-nál már be van küldve, javítottam a tranzakciós azonosítót, mostmár lekérdezheti a státuszt","Figyelem");
                }
                else
                {
                    MessageBox.Show("A számla a NAV-nál ezzel a Tranzakciós kóddal szerepel, nincs teendőnk", "Figyelem");
                }
            }
            else
            {
                MessageBox.Show("A számla a NAV-nál nem található beküldve", "Figyelem");
            }

        }
    }
}
