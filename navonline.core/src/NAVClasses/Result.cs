namespace navonline.core.NAVClasses
{
    /// <summary>
    /// Common result block of every service response.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// HTTP válasz, OK esetén siker
        /// </summary>
        public string funcCode { get; set; }
        /// <summary>
        /// Nav hibakód
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// Hibaüzenet
        /// </summary>
        public string message { get; set; }
    }
}
