using System.Collections.Generic;
using System.Linq;

namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Teljes COMMON-on belüli Error objektum
    /// </summary>
    public class GeneralErrorResponse
    {
        /// <summary>
        /// Lists and Result start non-null so IsAnyError can be read without null checks.
        /// </summary>
        public GeneralErrorResponse()
        {
            TechnicalValidationMessages = new List<TechnicalValidationMessage>();
            BusinessValidationMessages = new List<BusinessValidationMessage>();
            Result = new Result();
        }

        /// <summary>
        /// Válasz COMMON rész, Http hívás eredménye
        /// </summary>
        public Result Result { get; set; }
        /// <summary>
        /// Technikai validacios üzenetek
        /// </summary>
        public List<TechnicalValidationMessage> TechnicalValidationMessages { get; set; }
        /// <summary>
        /// Üzleti validációs üzenetek
        /// </summary>        
        public List<BusinessValidationMessage> BusinessValidationMessages { get; set; }

        /// <summary>
        /// Hibás lekérdezést jelző flag
        /// </summary>
        //Válasz, ha hibás volt a lekérdezés vagy nem is végezték el a validációt
        public bool IsAnyError => TechnicalValidationMessages.Any() || Result.funcCode != "OK";
    }
}
