using System;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Представление заголовка блока данных для ЧДУ
    /// </summary>
    public class ChduBlockIndex
    {
        /// <summary>
        /// Packed header: bit 0 is the start flag, bits 1-6 the message type, bits 7-8 the part,
        /// bits 9-31 the ID.
        /// </summary>
        private uint _blockIndex;

        public ChduBlockIndex(byte[] indexBytes)
        {
            if (indexBytes.Length != 4)
                throw new Exception("Block index must contains 4 bytes");
            _blockIndex = BConvert.BytesToInt(indexBytes);
        }

        public ChduBlockIndex(UInt32 blockIndex)
        {
            _blockIndex = blockIndex;
        }

        /// <summary>
        /// Создаёт заголовок в соответствии с параметрами блока
        /// </summary>
        /// <param name="isStartBlock">Признак, является ли блок начальным</param>
        /// <param name="messageType">Тип сообщения</param>
        /// <param name="messagePart">Тип части сообщения для блока</param>
        /// <param name="id">ID сообщения/ номер блока</param>
        public ChduBlockIndex(bool isStartBlock, EMessageType messageType, EMessagePart messagePart, int id)
        {
            // Fields are added without masking, so a type above 63, a part above 3 or an ID above
            // 23 bits spills into the next field. For example, start, type 2, part 1 and id 5 give
            // 1+4+128+2560 = 2693.
            _blockIndex = (uint)((isStartBlock ? 1 : 0) + ((int)messageType << 1) + ((int)messagePart << 7) + (id << 9));
        }

        public Int64 Value
        {
            get { return _blockIndex; }
        }

        public byte[] Bytes
        {
            get { return BConvert.IntToBytes(_blockIndex, 4); }
        }

        /// <summary>
        /// Признак, является ли блок начальным для сообщения
        /// </summary>
        public bool IsStartMessage
        {
            get { return (_blockIndex & 1) == 1; }
            set { _blockIndex = (_blockIndex & 0xFFFFFFFE) + (uint)(value ? 1 : 0); }
        }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public EMessageType MessageType
        {
            get { return (EMessageType)((_blockIndex & 126) >> 1); }
            // The mask clears bits 1-6 before the new type is added.
            set { _blockIndex = (_blockIndex & 0xFFFFFF81) + ((uint)value << 1); }
        }

        /// <summary>
        /// Тип части сообщения, к которой относится блок
        /// (ввод, вывод или квитанция)
        /// </summary>
        public EMessagePart MessagePart
        {
            get { return (EMessagePart)((_blockIndex & 384) >> 7); }
            // The mask clears bits 7-8 before the new part is added.
            set { _blockIndex = (_blockIndex & 0xFFFFFE7F) + ((uint)value << 7); }
        }

        /// <summary>
        /// ID сообщения или номер блока в сообщении
        /// </summary>
        public Int32 ID
        {
            get { return (Int32)((_blockIndex & 0xFFFFFE00) >> 9); }
            // Only the low 23 bits of the ID survive the shift.
            set { _blockIndex = (_blockIndex & 0x1FF) + (uint)(value << 9); }
        }

        /// <summary>
        /// Является ли блок штампом сообщения
        /// </summary>
        public bool IsStampMessage
        {
            get { return MessagePart == EMessagePart.Stamp; }
        }

        /// <summary>
        /// Является ли блок блоком запроса
        /// </summary>
        public bool IsRequestMessage
        {
            get { return MessagePart == EMessagePart.Request; }
        }

        /// <summary>
        /// Являтеся ли блок блоком ответа
        /// </summary>
        public bool IsResponseMessage
        {
            get { return MessagePart == EMessagePart.Response; }
        }
        
        /// <summary>
        /// Являтеся ли блок блоком сообщения на печать
        /// </summary>
        public bool IsPrintMessage
        {
            get { return MessagePart == EMessagePart.Print; }
        }

        /// <summary>
        /// Возвращает номер единственного или последнего блока
        /// </summary>
        public int BlockNumber
        {
            // A continuation block or a start service block carries its block number in ID; any
            // other start block is block 1.
            get
            {
                if (IsStartMessage == false)
                    return ID;

                if (IsStartMessage == true && MessageType == EMessageType.ServiceMessage)
                    return ID;

                return 1;
            }
        }

        /// <summary>
        /// Удобный идентификатор записи
        /// </summary>
        public string DokladId
        {
            get
            {
                // Only start blocks carry the message ID here.
                if (IsStartMessage == true)
                    return this.ID.ToString();
                else
                    return string.Empty;
            }
        }
    }
}
