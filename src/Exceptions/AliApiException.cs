using System;

namespace JSON.GTA.Exceptions
{
    /// <summary>
    /// An error answered by the marketplace's API: the API's name, its error code and its message.
    /// </summary>
    public class AliApiException : Exception
    {
        public AliApiException(string errorCode, string errorMessage)
            : this(string.Empty, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// The message reads "apiName[errorCode]: errorMessage", so the code never starts it.
        /// </summary>
        public AliApiException(string apiName, string errorCode, string errorMessage)
            : base(string.Format("{0}[{1}]: {2}", apiName, errorCode, errorMessage))
        {
            ApiName = apiName;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public string ApiName { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
