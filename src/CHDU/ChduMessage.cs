/*
 * Collects the blocks of one stored message into separate byte buffers for each part and exposes
 * them as UTF-8 strings and a deserialized stamp. A caller creates it from the start block's
 * number and header, then passes each following block to AddBlock. AddBlock routes the payload by
 * the block header's MessagePart into the request, response, print or stamp buffer. It diverts
 * foreign service-message blocks into the service buffer instead. IsValidMessage and IsEmpty then
 * judge the assembled message only from those buffer counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrireTia.CHDU
{
    /// <summary>
    /// Представление блоков ЧДУ в виде целого сообщения
    /// </summary>
    public class ChduMessage
    {
        /// <summary>
        /// All five buffers start non-null and empty, so AddBlockData and the Count checks in
        /// IsValidMessage and IsEmpty need no null tests. BlockCount starts at zero and is left for
        /// the caller to fill in.
        /// </summary>
        public ChduMessage(long startBlockID, ChduBlockIndex startBlockIndex)
        {
            BlockCount = 0;

            StartBlockID = startBlockID;
            StartBlockIndex = startBlockIndex;

            ResponseData = new List<byte>();
            RequestData = new List<byte>();
            PrintMessageData = new List<byte>();
            ServiceMessageData = new List<byte>();
            StampData = new List<byte>();
        }

        /// <summary>
        /// Номер блока с которого начинается сообщение
        /// </summary>
        public long StartBlockID { get; set; }

        /// <summary>
        /// Полное количество блоков сообщения
        /// </summary>
        public int BlockCount { get; set; }

        /// <summary>
        /// Индекс начального блока
        /// </summary>
        public ChduBlockIndex StartBlockIndex { get; private set; }

        #region Request

        /// <summary>
        /// Данные запроса
        /// </summary>
        public List<byte> RequestData { get; private set; }

        /// <summary>
        /// Запрос
        /// </summary>
        public string Request
        {
            // The whole accumulated buffer is decoded at once, so a multi-byte UTF-8 character
            // split across two blocks still decodes correctly. An empty buffer yields an empty
            // string, never null.
            get
            {
                if (RequestData != null && RequestData.Count > 0)
                    return Encoding.UTF8.GetString(RequestData.ToArray());
                else
                    return string.Empty;
            }
            // Null or empty clears the existing list in place. Any other value replaces the list
            // with a new one holding its UTF-8 bytes, so a RequestData reference taken earlier
            // does not see the new content. Response, PrintMessage and ServiceMessage setters
            // follow the same rule.
            set
            {
                if (string.IsNullOrEmpty(value))
                    RequestData.Clear();
                else
                    RequestData = Encoding.UTF8.GetBytes(value).ToList();
            }
        }

        #endregion

        #region Response
        /// <summary>
        /// Данные ответа
        /// </summary>
        public List<byte> ResponseData { get; private set; }

        /// <summary>
        /// Ответ
        /// </summary>
        public string Response
        {
            get
            {
                if (ResponseData != null && ResponseData.Count > 0)
                    return Encoding.UTF8.GetString(ResponseData.ToArray());
                else
                    return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    ResponseData.Clear();
                else
                    ResponseData = Encoding.UTF8.GetBytes(value).ToList();
            }
        }

        #endregion

        #region Print Message

        /// <summary>
        /// Данные печатного сообщения
        /// </summary>
        public List<byte> PrintMessageData { get; private set; }

        /// <summary>
        /// Печатное сообщение
        /// </summary>
        public string PrintMessage
        {
            get
            {
                if (PrintMessageData != null && PrintMessageData.Count > 0)
                    return Encoding.UTF8.GetString(PrintMessageData.ToArray());
                else
                    return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    PrintMessageData.Clear();
                else
                    PrintMessageData = Encoding.UTF8.GetBytes(value).ToList();
            }
        }

        #endregion

        #region Service Message

        /// <summary>
        /// Данные сообщения об ошибке
        /// </summary>
        public List<byte> ServiceMessageData { get; private set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ServiceMessage
        {
            // Text set or collected here is what makes IsValidMessage return false.
            get
            {
                if (ServiceMessageData != null && ServiceMessageData.Count > 0)
                    return Encoding.UTF8.GetString(ServiceMessageData.ToArray());
                return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    ServiceMessageData.Clear();
                else
                    ServiceMessageData = Encoding.UTF8.GetBytes(value).ToList();
            }
        }

        #endregion

        #region Stamp Message

        /// <summary>
        /// Данные штампа
        /// </summary>
        public List<byte> StampData { get; private set; }

        /// <summary>
        /// Информация из штампа сообщения
        /// </summary>
        public MessageStamp Stamp
        {
            // The stamp is deserialized from the raw bytes on every read. Any exception from the
            // conversion is swallowed and gives null, which ChduFilterMessages treats as a message
            // with no date to check.
            get
            {
                try { return BConvert.GetObject(StampData, typeof(MessageStamp)) as MessageStamp; }
                catch (Exception) { return null; }
            }
            // Null clears the buffer; otherwise the buffer is replaced by value.ToBytes(). If
            // ToBytes throws, the exception is swallowed and StampData keeps its previous bytes.
            set
            {
                try
                {
                    if (value == null)
                        StampData.Clear();
                    else
                        StampData = value.ToBytes().ToList();
                }
                catch (Exception) { }
            }
        }

        #endregion

        /// <summary>
        /// A null block is ignored.
        /// </summary>
        public void AddBlock(ChduBlockData block)
        {
            if (block == null)
                return;

            // проверка на принтерное по загрузке ошибки
            if (StartBlockIndex != null
                && StartBlockIndex.MessageType != block.BlockIndex.MessageType
                && block.BlockIndex.MessageType == EMessageType.ServiceMessage
                && block.BlockIndex.MessagePart != EMessagePart.Stamp)
            {
                // A block is diverted here when its header says ServiceMessage, the start block
                // has a different type, and the block is not a stamp. Its payload goes to the
                // service buffer whatever its part. Example: start type PrintText, block
                // ServiceMessage/Print lands in ServiceMessageData, not PrintMessageData.
                ServiceMessageData.AddRange(block.Data);
            }
            else
            {
                // Every other block is routed by its part, including service blocks inside a
                // service-message start and service-message stamps.
                AddBlockData(block.BlockIndex.MessagePart, block.Data);
            }
        }

        /// <summary>
        /// Data is appended, so blocks must arrive in order for each buffer to reassemble
        /// correctly. Null data is ignored. A part other than the four tested falls through every
        /// branch and its data is dropped.
        /// </summary>
        public void AddBlockData(EMessagePart type, byte[] data)
        {
            if (data == null)
                return;

            if (type == EMessagePart.Request)
                RequestData.AddRange(data);
            else if (type == EMessagePart.Response)
                ResponseData.AddRange(data);
            else if (type == EMessagePart.Print)
                PrintMessageData.AddRange(data);
            else if (type == EMessagePart.Stamp)
                StampData.AddRange(data);
        }

        /// <summary>
        /// The service buffer is filled only by the diversion in AddBlock or by setting
        /// ServiceMessage, so any such text marks the message invalid.
        /// </summary>
        public bool IsValidMessage()
        {
            return (ServiceMessageData.Count == 0);
        }

        public bool IsEmpty()
        {
            // Stamp and service bytes are not counted, so a message holding only a stamp or only
            // an error still reports empty.
            return (RequestData.Count <= 0 && ResponseData.Count <= 0 && PrintMessageData.Count <= 0);
        }
    }
}
