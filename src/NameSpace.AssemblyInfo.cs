using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("PrireTia")]
[assembly: AssemblyProduct("DRVTAXIS")]
[assembly: AssemblyDescription("Driver pre prácu s daňovými tlačiarňami CHDU pre elektronickú registračnú pokladňu(ERP) pre slovenské daňové doklady: pokladničný blok, dobropis, úpis, výber na úhradu , výplata,...")]

[assembly: AssemblyVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("PrireTia.Tests")]

namespace PrireTia
{
    public static class PrireTiaErrorCode
    {
        /// <summary>
        /// Chyby CHDU
        /// </summary>
        public enum Chdu
        {
            None = 0,
            ConnectingError = 4000,
            NotConnected = 4001,
            MissingStartBlock = 4014,
            BadStartBlock = 4015,
            MissingIdentityData = 4016,
            MissingAuthData = 4017,
            MissingMessage = 4002,
            TimeoutCommand = 4003,
            TimeoutDataBlock = 4004,
            BadCommand = 4005,
            ParameterOutOfRange = 4006,
            InvalidParameter = 4007,
            CTS = 4008,
            NoResponseData = 4009,
            InvalidStoredMessage = 4010,
            InvalidExecutionCommand = 4011,
            ChangedCHDU = 4012,
            LockCHDU = 4013
        }

        /// <summary>
        /// Chyby inicializácie
        /// </summary>
        public enum Init
        {
            #region Not Initialized (100 - 199)

            /// <summary>
            /// Nie je inicializovaný
            /// </summary>
            NotInitialized = 100,
            /// <summary>
            /// Skrátené DIČ sa nezhoduje s DIČ v certrifikáte
            /// </summary>
            DicMismatch,
            /// <summary>
            /// Datum registrácie prevádzky sa nezhoduje s prevádzkou v certifikáte
            /// </summary>
            DkpMismatch,
            /// <summary>
            /// Certifikát expiroval
            /// </summary>
            CertExpired,
            /// <summary>
            /// DIČ je v zlom tvare
            /// </summary>
            DicWrongFormat,
            /// <summary>
            /// IČ DPH je v zlom tvare
            /// </summary>
            IcDphWrongFormat,
            /// <summary>
            /// IČO je v zlom tvare
            /// </summary>
            IcoWrongFormat,
            /// <summary>
            /// Dátum registrácie prevádzky je v zlom tvare
            /// </summary>
            DkpWrongFormat,
            /// <summary>
            /// Nie je inicializovaný na front-end
            /// </summary>
            AUNotInitialized,

            #endregion

            #region Critical error (900 - 999)

            CriticalError = 999

            #endregion
        }

        /// <summary>
        /// Chyby pri odosielaní
        /// </summary>
        public enum SendReceipt
        {
            /// <summary>
            /// Dátum zaslania sa nezhoduje s dátumom vystavenia dokladu
            /// </summary>
            IssueDateMismatch = 3000,
            /// <summary>
            /// Sadzby DPH na doklade a vo vouchery sa nezhodujú
            /// </summary>
            VoucherVatRateMismatch,
            /// <summary>
            /// Voucher už bol použitý
            /// </summary>
            VoucherUnused,
            /// <summary>
            /// Číslo dokladu nieje vyplnené
            /// </summary>
            EmptyInvoiceNumber,
            /// <summary>
            /// Číslo vouchera nieje vyplnené
            /// </summary>
            EmptyVoucherNumber
        }

        /// <summary>
        /// Print Engine
        /// </summary>
        public enum PrintEngine
        {
            DefinitionsDirectoryNotExists = 2001,
            DefinitionNotExist,
            ItemDefinitionNotExists,
            DefinitionParamsRequired,
            DefinitionFileParseError,
            DuplicateDefinitionFile,
            MissingSettingsFile,
            SettingsFileParseError
        }

        /// <summary>
        /// Chyby WebClienta
        /// </summary>
        public enum WebClient
        {
            None = 0,
            /// <summary>
            /// Chyba pri parsovaní dokumentu
            /// </summary>
            InputParseError = 1000,
            /// <summary>
            /// Chyba pri validácii dokumentu
            /// </summary>
            InputValidationError,
            /// <summary>
            /// Chyba pri prenose dát
            /// </summary>
            Network,
            /// <summary>
            /// Chyba pri parsovaní odpovede
            /// </summary>
            OutputParseError,
            /// <summary>
            /// Vnútorna chyba kniznice webClienta
            /// </summary>
            OtherBySendingSoap,
            /// <summary>
            /// Ostatné chyby
            /// </summary>
            Other,
            /// <summary>
            /// Systém FS vrátil chybu
            /// </summary>
            FSReturnedError,
            /// <summary>
            /// Dokument v odpovedi nebol potvrdený v DTD
            /// </summary>
            OutputValidationError
        }
    }
}
