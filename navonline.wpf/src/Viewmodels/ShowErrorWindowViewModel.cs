/*
 * Wraps an error response for the error window and derives two flags once, at construction.
 * ShowError is set when there is any technical message, or any business message with result code
 * ERROR, and OnlyWarning is its exact opposite.
 */
using Briberen.Core.Wpf.Wpf;
using navonline.core.NAVClasses;
using System.Linq;

namespace navonline.wpf.Viewmodels
{
    public class ShowErrorWindowViewModel : ViewModelBase
    {
        public GeneralErrorResponse Response { get;  }
        public ShowErrorWindowViewModel(GeneralErrorResponse errorResponse)
        {
            Response = errorResponse;
            OnlyWarning = !Response.BusinessValidationMessages.Any(p => p.validationResultCode == "ERROR") && Response.TechnicalValidationMessages.Count==0;
            ShowError = Response.TechnicalValidationMessages.Count > 0 || Response.BusinessValidationMessages.Any(p => p.validationResultCode == "ERROR");
        }

        public bool OnlyWarning { get;  }

        public bool ShowError { get; }
    }
}
