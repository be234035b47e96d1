/*
 * Holds the result of SendMessage: the error type, the message, the request body that was sent,
 * and any parsed response.
 */
namespace PrireTia.WebClient
{
    public class PrireTiaWebClientResponse
    {
        public int ErrorType { get; set; }
        public string Message { get; set; }
        public string RequestMessage { get; set; }
        public ResponseMessage ResponseMessage { get; set; }
    }
}
