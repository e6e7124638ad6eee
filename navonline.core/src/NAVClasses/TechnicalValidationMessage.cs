/*
 * Holds one technical validation entry of an API reply: result code, error code and message.
 */
namespace navonline.core.NAVClasses
{
    public class TechnicalValidationMessage
    {
        public string validationResultCode { get; set; }
        public string validationErrorCode { get; set; }
        public string message { get; set; }
    }
}
