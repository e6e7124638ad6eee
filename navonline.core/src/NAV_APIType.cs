namespace navonline.core
{
    /// <summary>
    /// Selects the service operation; each value maps to one URL path segment.
    /// </summary>
    public enum NAV_APIType
    {
        /// <summary>
        /// Tokencsere, lekérdezés típus
        /// </summary>
        TokenExchange,
        /// <summary>
        /// Számlák feltöltése, lekérdezés típus
        /// </summary>
        ManageInvoice,
        /// <summary>
        /// Tranzakció eredményének lekérdezése, lekérdezés típus
        /// </summary>
        QueryInvoiceStatus,
        /// <summary>
        /// Számla lekérdezése
        /// </summary>
        QueryInvoiceData,
        /// <summary>
        /// Adóalany lekérdezése
        /// </summary>
        QueryTaxPayer
    }
}
