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
            // Types listed here are treated as print output; a new print type must be added to
            // keep this check correct.
            return (value == EMessageType.PrintMessage ||
                    value == EMessageType.AdjustMoneyPrintMessage ||
                    value == EMessageType.GameOverPrintMessage ||
                    value == EMessageType.LastTicketMessage ||
                    value == EMessageType.OpenDayPrintMessage ||
                    value == EMessageType.CloseDayPrintMessage ||
                    value == EMessageType.RefundMoneyPrintMessage ||
                    value == EMessageType.TestMessage ||
                    value == EMessageType.XReportMessage);
        }
    }
}
