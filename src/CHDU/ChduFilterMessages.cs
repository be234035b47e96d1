using System;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Selects messages by type and date period and tells the reader when to stop scanning.
    /// </summary>
    public class ChduFilterMessages : IChduFilter
    {
        public ChduFilterMessages()
        {
            // UndefinedMessage disables the type check, so by default every type passes.
            MessageType = EMessageType.UndefinedMessage;

            // Default period is wide enough that only the type check matters unless the caller
            // narrows it.
            StartDate = new DateTime(2019, 1, 1, 0, 0, 0);
            EndDate = new DateTime(2222, 2, 22, 22, 22, 22);
        }

        /// <summary>
        /// Тип сообщения по которому идёт выборка
        /// </summary>
        public EMessageType MessageType { get; set; }

        /// <summary>
        /// Дата начала периода выборки
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания периода выборки
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Проверка правильности сообщения
        /// </summary>
        /// <param name="message">Сообщение для проверки</param>
        /// <returns>Признак правильности сообщения</returns>
        public bool IsFilterSuccess(ChduMessage message)
        {
            // Проверка типа
            if (MessageType != EMessageType.UndefinedMessage && MessageType != message.StartBlockIndex.MessageType)
                return false;

            // Проверка даты
            MessageStamp stamp = message.Stamp;
            // A missing stamp or a MinValue date means no date is known, so the message passes the
            // date check.
            if (stamp != null && stamp.Date != DateTime.MinValue)
            {
                // Both bounds are inclusive.
                if (stamp.Date < StartDate || stamp.Date > EndDate)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Признак необходимости остановки выборки сообщений
        /// </summary>
        /// <param name="message">Сообщение для проверки</param>
        /// <returns>Признак необходимости остановки выборки</returns>
        public bool StopSearch(ChduMessage message)
        {
            // Проверка даты
            MessageStamp stamp = message.Stamp;
            // Scanning stops at the first stamp dated after EndDate, so the caller must read
            // records in date order for this to be correct.
            if (stamp != null && stamp.Date > EndDate)
                return true;

            return false;
        }
    }
}
