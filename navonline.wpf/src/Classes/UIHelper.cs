/*
 * Shows the application's modal dialogs and error messages. Error responses go to an error window,
 * and exceptions are passed to Utils.Log and then shown in a message box. Two small input dialogs
 * return a tax number or an exchange rate to the caller. Each window-based helper blocks on
 * ShowDialog, so callers continue only after the user closes the window.
 */
using navonline.core;
using navonline.core.NAVClasses;
using System;
using System.Collections.Generic;

namespace navonline.wpf.Classes
{
    public static class UIHelper
    {

        public static void ShowError(GeneralErrorResponse res)
        {
            ShowErrorWindow w = new ShowErrorWindow();
            w.SetData(res);
            
            
            w.ShowDialog();
        }

        public static void ShowException(Exception ex, string message)
        {
            string text = ex.Message;
            string stackTrace = ex.StackTrace;
            if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
            {
                // The inner message and stack trace are appended with no separator, and only when
                // the inner message is non-empty; deeper inner exceptions are not included.
                text += ex.InnerException.Message;
                stackTrace += ex.InnerException.StackTrace;
            }
                

            System.Windows.MessageBox.Show(message + text + stackTrace, "Figyelem", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        public static void ExceptionHandler(this Exception ex, string msg = "Hiba a müvelet végrehajtása közben")
        {
            Utils.Log(msg);
            Utils.Log(ex.Message);
            if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
            {
                Utils.Log(ex.InnerException.Message);
            }

            Utils.Log(ex.StackTrace);

            // When the message mentions a closed connection, the caller's message is replaced with
            // a connection-error text; the full details were already logged above.
            if (ex.Message.Contains("connection was closed"))
            {
                msg = "Kapcsolódási hiba";
            }
            ShowException(ex, msg);
        }

        public static string GetVatNumber(string old)
        {
            SetTaxNumber w = new SetTaxNumber();
            w.taxnum = old;
            w.taxnumber.Text = old.Trim();
            w.ShowDialog();
            if (w.ResultOK)
            {
                return w.taxnum;
            }
            // "*" marks a cancelled dialog and callers compare against it, so a real tax number
            // cannot be "*"; old must be non-null because it is trimmed.
            return "*";
        }


        public static void MessageMulti(List<string> lista)
        {
            MessageWindow  w = new MessageWindow();
            w.MessageList = lista;
            w.set();
            w.ShowDialog();
        }

        public static decimal ArfolyamCsere()
        {
            SetDevizaArfolyam w = new SetDevizaArfolyam();
            w.ShowDialog();
            if (w.ResultOK)
            {
                return w.Arfolyam;
            }
            // 0 means cancelled; callers treat any value below 1 as no rate.
            return 0;
        }
    }
}
