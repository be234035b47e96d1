/*
 * Adds an extension method so callers can ask any EMessageType value whether it is one of the
 * printing kinds.
 */
namespace PrireTia.CHDU
{
    /// <summary>
    /// Расширения для перечисления EMessageType
    /// </summary>
    public static class ExtensionMessageType
    {
        /// <summary>
        /// Возвращает true, если тип относится к типу печати
        /// </summary>
        public static bool IsPrintType(this EMessageType value)
        {
            // Membership is this explicit list of nine values. Every value not listed returns
            // false, including ServiceMessage and UndefinedMessage. A new printing type must be
            // added here to be recognized.
            return (value == EMessageType.PrintTreasuryDocument ||
                    value == EMessageType.PrintPaymentOfInvoices ||
                    value == EMessageType.PrintDeposit ||
                    value == EMessageType.PrintWithdrawalCash ||
                    value == EMessageType.PrintParagon ||
                    value == EMessageType.CopyDocument ||
                    value == EMessageType.PrintText ||
                    value == EMessageType.PrintFinancialStatement ||
                    value == EMessageType.PrintUnsendMessage);
        }
    }
}
