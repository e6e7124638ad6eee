namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Outcome of an invoice upload.
    /// </summary>
    public class SendInvoiceResult
    {

        /// <summary>
        /// Hiba objektum
        /// </summary>
        public GeneralErrorResponse ErrorResponse { get; set; }

        /// <summary>
        /// Feltöltés tranzakció azonosítója, ez alapján végezhető később a feltöltés állapotának lekérdezése
        /// </summary>
        public string TransactionID { get; set; }
    }
}
