using System;

namespace PrireTia.Common
{
    /// <summary>
    /// Flags: several warnings can be set at once, so new values must be distinct powers of two.
    /// </summary>
    [Flags]
    public enum PrireTiaWarningCode
    {
        NotConnectPrinter = 1,
        /// <summary>
        /// Rozdiel medzi aktuálnym a časom v pokladni je viac ako 5 minut
        /// </summary>
        BigDifferenceDates = 2,
        /// <summary>
        /// Certifikát expiroval
        /// </summary>
        ExpireCertificate = 4
    }
}
