/*
 * Exceptions raised by the web client. The base type carries a numeric error code and optionally
 * the raw text that caused the error. The input-validation subtype fixes the code to
 * InputValidationError and has no inner exception.
 */
using System;

namespace PrireTia.WebClient
{
    /// <summary>
    /// Generic exception for eKasa web client layer.
    /// </summary>
    public class PrireTiaWebClientException : Exception
    {
        public String Content { get; set; }
        /// <summary>
        /// Holds the enum value cast to int, so callers compare it against
        /// PrireTiaErrorCode.WebClient values cast the same way.
        /// </summary>
        public int ErrorType { get; set; }

        public PrireTiaWebClientException(PrireTiaErrorCode.WebClient errorType, string message, Exception innerException) : base(message, innerException)
        {
            this.ErrorType = (int)errorType;
        }

        public PrireTiaWebClientException(PrireTiaErrorCode.WebClient errorType, string message, Exception innerException, string content) : base(message, innerException)
        {
            this.ErrorType = (int)errorType;
            this.Content = content;
        }
    }

    public class PrireTiaWebClientValidateInputException : PrireTiaWebClientException
    {
        public PrireTiaWebClientValidateInputException(string message) : base(PrireTiaErrorCode.WebClient.InputValidationError, message, null)
        {
        }
    }
}
