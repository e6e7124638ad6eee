namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Belföldi online adószám lekérdezés válasza
    /// </summary>
    public class QueryTaxpayerResponse
    {
        /// <summary>
        /// Teljes cégnév
        /// </summary>
        public string taxpayername { get; set; }
        /// <summary>
        /// Székhely város
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// Székhely irányítószám
        /// </summary>
        public string postalcode { get; set; }
        /// <summary>
        /// Utca
        /// </summary>
        public string utca { get; set; }
    }
}
