using System;
using PrireTia.Common;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Mutable device status with public fields and no locking; callers own synchronisation.
    /// </summary>
    public class CHDUState
    {
        /// <summary>
        /// Код предупреждения ЧДУ (при его обработке)
        /// </summary>
        public int WarningCode;

        /// <summary>
        /// Текст предупреждения ЧДУ
        /// </summary>
        public string WarningMessage;

        /// <summary>
        /// Дата последней записи в ЧДУ
        /// </summary>
        public DateTime LastWriteDate;

        /// <summary>
        /// Версия ПО ЧДУ
        /// </summary>
        public string Version;

        /// <summary>
        /// Дата самой старой не отправленной транзакции в ЧДУ
        /// </summary>
        public DateTime OldestUnsendDate;

        /// <summary>
        /// Последняя выданная квитанция
        /// </summary>
        public int LastReceiptNumber;

        /// <summary>
        /// Дата выдачи последней квитанции
        /// </summary>
        public DateTime LastReceiptDate;

        /// <summary>
        /// Последний выданный офлайн-номер
        /// </summary>
        public int LastOfflineNumber;

        /// <summary>
        /// Последний номер блока, при записи в который произошла ошибка
        /// </summary>
        public long LastFailBlock;

        /// <summary>
        /// Количество ошибок при записи в ЧДУ
        /// </summary>
        public int FailCounts;

        /// <summary>
        /// Starts at 1, so the first receipt issued is number 1 rather than 0.
        /// </summary>
        public int NextReceiptNumber = 1; // следующая квитанция

        /// <summary>
        /// Добавляет к WarningCode код с новым значением, также, устанавливая WarningMessage
        /// </summary>
        /// <param name="code">Код предупреждения (PrireTiaWarningCode)</param>
        public void AddWarning(PrireTiaWarningCode code, string message)
        {
            // Codes are OR-ed as bit flags, so each code should be a distinct bit; adding the same
            // code twice leaves WarningCode unchanged.
            WarningCode |= (int)code;

            // Messages accumulate one per line; a repeated call appends the text again even when
            // the code was already set.
            if (string.IsNullOrEmpty(WarningMessage))
                WarningMessage = message;
            else
                WarningMessage = WarningMessage + Environment.NewLine + message;
        }
    }
}
