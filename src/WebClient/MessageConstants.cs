using System;

namespace PrireTia.WebClient
{
    /// <summary>
    /// Konstanty pouzivane v SDK
    /// </summary>
    public class MessageConstants
    {
        /// <summary>
        /// URL adresa CDU eKasa systemu pre oficialne odosielanie
        /// </summary>
        public const String EKASA_URL = "https://ekasa.financnasprava.sk/mdu/soap/services/v2";

        /// <summary>
        /// URL adresa CDU eKasa systemu pre testovacie odosielanie
        /// </summary>
        public const String EKASA_URL_TEST = "https://iekasa.financnasprava.sk/mdu/soap/services/v2";

        /// <summary>
        /// Adresa s WSDL suborom pre EUS
        /// </summary>
        public const String EKASA_URL_WSDL = "https://ekasa.financnasprava.sk/mdu/soap/services/v2/ekasa_v2.wsdl";

        /*
            Nazvy dodavatela a systemu
        */
        public const String COMPANY_NAME = "TORDELIX TECHNOLOGIES, s. r. o.";
        /// <summary>
        /// Driver name and version identify this software to the online system.
        /// </summary>
        public const String PPEKK_NAME = "prireTia.win";
        public const String CHDU_NAME = "taxIS.CHDU";

        /// <summary>
        /// Verzia PPEKK
        /// </summary>
        public const String PPEKK_VERSION = "1.0.1.0";

        /// <summary>
        /// Verzia CHDU
        /// </summary>
        public const String CHDU_VERSION = "v1.01";
    }
}
