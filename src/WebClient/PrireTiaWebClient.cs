/*
 * Sends a signed receipt message to the SOAP service and wraps the outcome. SendMessage builds the
 * XML with a MessageCreator that uses the stored key store, picks the URL from the send mode or
 * the configured override, and posts the message through sendSoapData. That helper turns network
 * and HTTP errors into an EKasaSoapResponse instead of throwing. SendMessage then parses any
 * response body into a ResponseMessage and reports every failure through ErrorType and Message on
 * the returned PrireTiaWebClientResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;

namespace PrireTia.WebClient
{
    public class PrireTiaWebClient
    {
        /// <summary>
        /// Every SendMessage call passes this key store to a new MessageCreator.
        /// </summary>
        private PrireTiaKeyStore _keyStore;

        public PrireTiaWebClient(PrireTiaKeyStore keyStore)
        {
            _keyStore = keyStore;
        }

        public static void SetProfile(object o)
        {
        }

        /// <summary>
        /// The internal result of one POST. On success ErrorType and StateCode are both 0; on an
        /// HTTP error StateCode holds the negated status code.
        /// </summary>
        public class EKasaSoapResponse
        {
            public int ErrorType { get; set; }
            public int StateCode { get; set; }
            public string Message { get; set; }
            public string ResponseData { get; set; }
        }

        /// <summary>
        /// Network errors are returned as values with ErrorType set; any other exception is
        /// rethrown as PrireTiaWebClientException.
        /// </summary>
        private static EKasaSoapResponse sendSoapData(string url, string data, int timeout)
        {
            EKasaSoapResponse ekasaresponse = new EKasaSoapResponse();
            //Create the request
            HttpWebRequest EKasaRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            //Timeout from request or from settings (if given)
            if (timeout > 0)
            {
                EKasaRequest.Timeout = timeout;
            }
            else if (PrireTia.Settings.FsServiceTimeout > 0)
            {
                EKasaRequest.Timeout = PrireTia.Settings.FsServiceTimeout;
            }

            //For Debugging/profiling
            Stopwatch sw = new Stopwatch();

            // Force TLS 1.2 for the use in .NET 4.5
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            EKasaRequest.ContentType = "application/soap+xml; charset=utf-8";
            EKasaRequest.Accept = "application/soap+xml";
            EKasaRequest.Headers.Add("Cache-Control", "no-cache");
            EKasaRequest.Method = "POST";
            HttpWebResponse EKasaResponse = null;
            try
            {
                // The body is sent as UTF-8, matching the charset declared in ContentType.
                byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(data);
                using (Stream RequestStream = EKasaRequest.GetRequestStream())
                {
                    RequestStream.Write(Buffer, 0, Buffer.Length);
                }
                sw.Start();
                // GetResponse throws WebException for HTTP error statuses, so only successful
                // responses reach the lines below.
                EKasaResponse = (HttpWebResponse)EKasaRequest.GetResponse();
                sw.Stop();
                ekasaresponse.ResponseData = new StreamReader(EKasaResponse.GetResponseStream()).ReadToEnd();
                ekasaresponse.StateCode = 0;
                ekasaresponse.Message = "OK";
                EKasaResponse.Close();
            }
            catch (Exception webex)
            {
                // A WebException is returned as a value. ErrorType is Network by default and
                // FSReturnedError for status 400, and StateCode is the negated status, e.g. 500
                // gives -500. For protocol errors the error body is read so that a fault message
                // can still be parsed; a failure while reading it is ignored.
                if (webex is WebException)
                {
                    ekasaresponse.ErrorType = (int)PrireTiaErrorCode.WebClient.Network;
                    ekasaresponse.Message = webex.Message;
                    WebException webx = (WebException)webex;
                    if (webx.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse webResp = webx.Response as HttpWebResponse;
                        if (webResp != null)
                        {
                            if (webResp.StatusCode == System.Net.HttpStatusCode.BadRequest)
                            {
                                ekasaresponse.ErrorType = (int)PrireTiaErrorCode.WebClient.FSReturnedError;
                            }
                            ekasaresponse.StateCode = -(int)webResp.StatusCode;
                        }
                        if (String.IsNullOrEmpty(ekasaresponse.ResponseData))
                        {
                            try
                            {
                                ekasaresponse.ResponseData = new StreamReader(webResp.GetResponseStream()).ReadToEnd();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // Any other exception becomes a PrireTiaWebClientException with
                    // OtherBySendingSoap, which SendMessage turns back into a response value.
                    throw new PrireTiaWebClientException(PrireTiaErrorCode.WebClient.OtherBySendingSoap, webex.Message, webex);
                }
            }
            return ekasaresponse;
        }

        // Vykona request na danu adresu
        // vracia odpoved s vysledkom spracovania requestu
        internal PrireTiaWebClientResponse SendMessage(DataMessage message, PrireTiaWebClientSendMode mode, int timeout)
        {
            // The response is filled step by step. RequestMessage is set before sending, so it is
            // available even when sending fails.
            PrireTiaWebClientResponse webClientResponse = new PrireTiaWebClientResponse();
            try
            {
                MessageCreator messageCreator = new MessageCreator();
                messageCreator.setKeyStore(_keyStore);
                string xmlMessage = messageCreator.createXml(message);
                webClientResponse.RequestMessage = messageCreator.body;

                // NotSet is checked after the XML is built. The throw lands in the catch below and
                // becomes ErrorType Other with this message.
                if (mode == PrireTiaWebClientSendMode.NotSet)
                {
                    throw new Exception("PrireTiaWebClientSendMode not set");
                }

                // Settings.FsServiceUrl takes priority when it is non-empty; otherwise Test mode
                // uses EKASA_URL_TEST and any other mode uses EKASA_URL.
                string url = MessageConstants.EKASA_URL;
                if (mode == PrireTiaWebClientSendMode.Test)
                {
                    url = MessageConstants.EKASA_URL_TEST;
                }
                if (!String.IsNullOrEmpty(PrireTia.Settings.FsServiceUrl))
                {
                    url = PrireTia.Settings.FsServiceUrl;
                }
                EKasaSoapResponse soapResp = sendSoapData(url, xmlMessage, timeout);

                // ResponseMessage stays null when the service returned no body, e.g. after a
                // timeout. Any exception from the ResponseMessage constructor is reported as
                // Other.
                if (!String.IsNullOrEmpty(soapResp.ResponseData))
                {
                    webClientResponse.ResponseMessage = new ResponseMessage(soapResp.ResponseData);
                }
                webClientResponse.Message = soapResp.Message;
                webClientResponse.ErrorType = soapResp.ErrorType;
            }
            catch (Exception ex)
            {
                // A PrireTiaWebClientException keeps its own ErrorType; every other exception maps
                // to Other.
                if (ex is PrireTiaWebClientException)
                {
                    PrireTiaWebClientException webClientException = (PrireTiaWebClientException) ex;
                    webClientResponse.ErrorType = webClientException.ErrorType;
                    webClientResponse.Message = webClientException.Message;
                }
                else
                {
                    webClientResponse.ErrorType = (int)PrireTiaErrorCode.WebClient.Other;
                    webClientResponse.Message = ex.Message;
                }
                return webClientResponse;
            }
            return webClientResponse;
        }
    }
}
