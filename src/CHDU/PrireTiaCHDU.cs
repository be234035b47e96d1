using System;

namespace PrireTia.CHDU
{
    /// <summary>
    /// The numbers are fixed in groups, with login results from 10, the logo at 20 and printed
    /// documents from 21; new members must not reuse a value.
    /// </summary>
    public enum EMessageType
    {
        UndefinedMessage = 0,
        StartCHDU,
        AuthData,
        IdentityData,
        ServiceMessage,
        ChangeVersionDriver,
        ExportCHDU,

        LoginDocumentSuccess = 10,
        LoginDocumentFail = 11,
        ReLoginDocumentSuccess = 12,
        ReLoginDocumentFail = 13,
        LoginLocationSuccess = 14,
        LoginLocationFail = 15,
        ReLoginLocationSuccess = 16,
        ReLoginLocationFail = 17,
        FinancialStatement = 18,

        SendLogo = 20,

        PrintTreasuryDocument = 21,
        PrintPaymentOfInvoices = 22,
        PrintDeposit = 23,
        PrintWithdrawalCash = 24,
        PrintParagon = 25,
        CopyDocument = 26,
        PrintText = 27,
        PrintFinancialStatement = 28,
        PrintUnsendMessage = 29
    }

    /// <summary>
    /// The numeric value is what ServiceMessage.ID stores.
    /// </summary>
    public enum EServiceMessage
    {
        /// <summary>
        /// Bola odposlaná správa o chybnom bloku
        /// </summary>
        FailBlock = 1,
        /// <summary>
        /// Bola potvrdená správa o zablokovaní CHDU zariadenia
        /// </summary>
        LockChdu = 2
    }

    /// <summary>
    /// StartPart and EndPart frame a split message, and FullMessage marks a message that fits in
    /// one block.
    /// </summary>
    public enum EPartMessageBlock
    {
        Part = 0,
        /// <summary>
        /// Začiatocný blok dielčej správy
        /// </summary>
        StartPart = 1,
        /// <summary>
        /// Ukoncovací blok dielčej správy
        /// </summary>
        EndPart = 2,
        /// <summary>
        /// Kompletná správa
        /// </summary>
        FullMessage = 3
    }

    public enum EMessagePart
    {
        /// <summary>
        /// Zasielaná časť správy
        /// </summary>
        Request = 0,
        /// <summary>
        /// Prijatá časť správy
        /// </summary>
        Response,
        /// <summary>
        /// Vytlačená správa
        /// </summary>
        Print,
        /// <summary>
        /// Pečiatka
        /// </summary>
        Stamp
    }

    /// <summary>
    /// ByMessage is the zero default.
    /// </summary>
    public enum EWriteType
    {
        ByMessage = 0,
        WriteOnly,
        WriteAndPrint
    }

    /// <summary>
    /// Možnosti zobrazenia obsahu CHDU
    /// </summary>
    public enum EChduSaveOptionsMode
    {
        /// <summary>
        /// Hex
        /// </summary>
        Hex = 0,
        /// <summary>
        /// Decimal
        /// </summary>
        Decimal,
        /// <summary>
        /// Binary
        /// </summary>
        Binary,
        /// <summary>
        /// Text
        /// </summary>
        Text,
        /// <summary>
        /// Oddelit výtlačky
        /// </summary>
        SepareText,
        Bytes
    }

    /// <summary>
    /// Možnosti kontroly pamäte CHDU pri odosielaní dokladu na Finančnú správu
    /// </summary>
    public enum CHDUCheckOptions
    {
        /// <summary>
        /// Kontrola bloku pamäti CHDU po poslednom pokuse odoslať doklad
        /// </summary>
        Hardware = 1,
        /// <summary>
        /// Kontrola časovej medzery medzi odoslaním posledného dokladu a informáciami o zlyhaní bloku CHDU
        /// </summary>
        ReceiptData = 2,
        /// <summary>
        /// Všetky možnosti kontrol
        /// </summary>
        All = Hardware | ReceiptData
    }
}
