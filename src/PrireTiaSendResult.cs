namespace PrireTia
{
    /// <summary>
    /// Request payload for one send: the receipt XML plus how the result should be printed.
    /// </summary>
    public class PrireTiaSendRequest
    {
        /// <summary>
        /// The xml of the receipt of Taxis in format 2.0.0.1
        /// </summary>
        public string DataXml { get; set; }
        /// <summary>
        /// The options for printing
        /// </summary>
        public PrireTiaPrintOptions Print { get; set; }
    }

    /// <summary>
    /// Holds only the printable HTML of a receipt.
    /// </summary>
    public class PrireTiaPrintResult
    {
        /// <summary>
        /// The html of the print
        /// </summary>
        public string HTML { get; set; }
    }

    /// <summary>
    /// Outcome of one send. Error and warning codes are independent, so a send can succeed with a
    /// nonzero warning code.
    /// </summary>
    public class PrireTiaSendResult
    {
        /// <summary>
        /// The error code. If zero then the operation was successful
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// The error message. Not set if the operation was successful
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The warning code. If not zero then could not perform some task on the operation. Like signing the receipt
        /// </summary>
        public int WarningCode { get; set; }
        /// <summary>
        /// The warning message
        /// </summary>
        public string WarningMessage { get; set; }
        /// <summary>
        /// In case of success contains the receipt id from taxisnet
        /// </summary>
        public string ReceiptId { get; set; }
        /// <summary>
        /// In case of success contains the verification code bytes in base64 format
        /// </summary>
        public string QRCode { get; set; }
        /// <summary>
        /// In case of success contains the block Id, usually this is zero if you don't request for Blocks
        /// </summary>
        public long  BlockId { get; set; } 
        /// <summary>
        /// In case of success contains the print of the receipt in html. This is selected when we select _Print as Mode_
        /// </summary>
        public string HTML { get; set; }
    }
}
