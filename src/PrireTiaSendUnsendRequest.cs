/*
 * Groups one send or unsend request's mode, print options, email and service timeout values.
 */
using System;
using PrireTia.WebClient;

namespace PrireTia
{
    public class PrireTiaSendUnsendRequest
    {
        public PrireTiaWebClientSendMode SendMode { get; set; }
        public PrireTiaPrintOptions Print { get; set; }
        public String Email { get; set; }
        public Int32 FsServiceTimeout { get; set; }
    } 
}
