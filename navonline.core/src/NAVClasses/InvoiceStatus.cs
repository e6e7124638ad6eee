using System.Collections.Generic;
using System.Linq;

namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Számla feltöltés állapot válasza
    /// </summary>
    public class InvoiceStatus
    {
        /// <summary>
        /// ErrorResponse is left null here, unlike the message lists.
        /// </summary>
        public InvoiceStatus()
        {
            TechnicalValidationMessages = new List<TechnicalValidationMessage>();
            BusinessValidationMessages = new List<BusinessValidationMessage>();

        }
        /// <summary>
        /// Adatok feldolgozottságának állapota, ha ABORTED akkor hiba
        /// </summary>        
        public string invoiceStatus { get; set; }
        /// <summary>
        /// Hiba objektum
        /// </summary>
        public GeneralErrorResponse ErrorResponse { get; set; }
        /// <summary>
        /// Hibás feltöltést jelző flag
        /// </summary>
        public bool IsAnyInvoiceError => invoiceStatus == "ABORTED" || TechnicalValidationMessages.Any();

        /// <summary>
        /// Technikai validacios üzenetek
        /// </summary>
        public List<TechnicalValidationMessage> TechnicalValidationMessages { get; set; }
        /// <summary>
        /// Business validation messages of the upload status.
        /// </summary>
        public List<BusinessValidationMessage> BusinessValidationMessages { get; set; }
    }
}
