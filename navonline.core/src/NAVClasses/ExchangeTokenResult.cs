namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Tokencsere eredménye
    /// </summary>
    public class ExchangeTokenResult
    {
        /// <summary>
        /// Pairs the exchanged token with the error details of the same call.
        /// </summary>
        public ExchangeTokenResult(string exToken, GeneralErrorResponse eInfo)
        {
            ExchToken = exToken;
            ErrorResponse = eInfo;
        }

        /// <summary>
        /// Cserélt token érték
        /// </summary>
        public string ExchToken { get; set; }
        /// <summary>
        /// A hibára információ hordozója
        /// </summary>
        public GeneralErrorResponse ErrorResponse { get; set; }

    }
}
