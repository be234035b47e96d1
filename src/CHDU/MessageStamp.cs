/*
 * Snapshot of CHDU counters (fail-block positions, fail count, receipt and offline numbers, their
 * dates and three IDs), mapped by System.Xml.Serialization attributes to short element names under
 * a STAMP root and turned into bytes by ToBytes through BConvert.GetObjectBytes. A stamp starts
 * either from the parameterless constructor's starting values or as a copy of a ChduInfo. Each
 * DateTime is carried as a companion string in dd.MM.yyyy HH:mm:ss form, with DateTime.MinValue
 * written as an empty string. SetReceiptNumber and SetOfflineNumber record the current number and,
 * when isNext is true, also update the matching last values.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrireTia.CHDU
{
    [System.Serializable]
    [XmlRoot("STAMP")]
    public class MessageStamp
    {
        /// <summary>
        /// The DefaultValue attributes match these starting values for every element except DT,
        /// which starts at the current time rather than empty.
        /// </summary>
        public MessageStamp()
        {
            LastFailBlock = -1;
            BeforeFailBlock = -1;
            FailCounts = 0;
            LastReceiptNumber = 0;
            LastOfflineNumber = 0;
            ReceiptNumber = 0;
            OfflineNumber = 0;
            Date = System.DateTime.Now;
            IdentificationID = -1;
            AutentificationID = -1;
            StartChduID = -1;
        }

        /// <summary>
        /// Copies the counters and IDs from chduInfo. BeforeFailBlock is reset to -1, ReceiptNumber
        /// and OfflineNumber stay at 0, and Date comes from the clock, not from chduInfo.
        /// </summary>
        internal MessageStamp(ChduInfo chduInfo)
        {
            LastFailBlock = chduInfo.LastFailBlock;
            BeforeFailBlock = -1;
            FailCounts = chduInfo.FailCounts;
            OldestFailBlock = chduInfo.OldestFailBlock;
            LastReceiptNumber = chduInfo.LastReceiptNumber;
            LastReceiptDate = chduInfo.LastReceiptDate;
            LastOfflineNumber = chduInfo.LastOfflineNumber;
            Date = System.DateTime.Now;
            IdentificationID = chduInfo.IdentificationID;
            AutentificationID = chduInfo.AutentificationID;
            StartChduID = chduInfo.StartChduID;
        }

        [XmlElement("LFB")]
        [DefaultValue(-1)]
        public long LastFailBlock { get; set; }

        [XmlElement("BFB")]
        [DefaultValue(-1)]
        public long BeforeFailBlock { get; set; }

        [XmlElement("FC")]
        [DefaultValue(0)]
        public int FailCounts { get; set; }

        /// <summary>
        /// Text form of OldestFailBlock. The getter and setter follow the same rule as
        /// LastReceiptDateStr and DateString: MinValue and an empty or null string map to each
        /// other.
        /// </summary>
        [XmlElement("OFDT")]
        [DefaultValue("")]
        public string OldestFailBlockStr
        {
            get
            {
                if (OldestFailBlock == System.DateTime.MinValue)
                    return string.Empty;
                return OldestFailBlock.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    OldestFailBlock = System.DateTime.MinValue;
                else
                {
                    // The exact format is tried first with the current culture. Text in any other
                    // shape falls back to DateTime.Parse, and text that neither method accepts
                    // throws FormatException out of the setter.
                    try
                    {
                        OldestFailBlock = System.DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (System.FormatException)
                    {
                        OldestFailBlock = System.DateTime.Parse(value);
                    }
                }
            }
        }

        /// <summary>
        /// Čas uloženia najstarší bloku s chybou
        /// </summary>
        [XmlIgnore]
        public System.DateTime OldestFailBlock { get; set; }

        [XmlElement("LRN")]
        [DefaultValue(0)]
        public int LastReceiptNumber { get; set; }

        [XmlElement("LRNDT")]
        [DefaultValue("")]
        public string LastReceiptDateStr
        {
            get
            {
                if (LastReceiptDate == System.DateTime.MinValue)
                    return string.Empty;
                return LastReceiptDate.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    LastReceiptDate = System.DateTime.MinValue;
                else
                {
                    try
                    {
                        LastReceiptDate = System.DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (System.FormatException)
                    {
                        LastReceiptDate = System.DateTime.Parse(value);
                    }
                }
            }
        }

        /// <summary>
        /// Dátum a čas úpisu posledného pokladničného dokladu
        /// </summary>
        [XmlIgnore]
        public System.DateTime LastReceiptDate { get; set; }

        [XmlElement("LON")]
        [DefaultValue(0)]
        public int LastOfflineNumber { get; set; }

        [XmlElement("RN")]
        [DefaultValue(0)]
        public int ReceiptNumber { get; set; }

        [XmlElement("ON")]
        [DefaultValue(0)]
        public int OfflineNumber { get; set; }

        /// <summary>
        /// For example, "42" with isNext true sets both OfflineNumber and LastOfflineNumber to 42,
        /// while with isNext false only OfflineNumber becomes 42. Null or non-numeric text sets
        /// OfflineNumber to 0 and leaves LastOfflineNumber unchanged.
        /// </summary>
        public void SetOfflineNumber(string paragonNumber, bool isNext)
        {
            int num;
            if (int.TryParse(paragonNumber, out num))
            {
                OfflineNumber = num;
                if (isNext)
                    LastOfflineNumber = OfflineNumber;
            }
            else
                OfflineNumber = 0;
        }

        /// <summary>
        /// receiptDate is stored only when the number parses and isNext is true. With isNext false,
        /// LastReceiptNumber and LastReceiptDate keep their earlier values. Unparsable text sets
        /// ReceiptNumber to 0.
        /// </summary>
        public void SetReceiptNumber(string receiptNumber, System.DateTime receiptDate, bool isNext)
        {
            int num;
            if (int.TryParse(receiptNumber, out num))
            {
                ReceiptNumber = num;
                if (isNext)
                {
                    LastReceiptDate = receiptDate;
                    LastReceiptNumber = num;
                }
            }
            else
                ReceiptNumber = 0;
        }

        /// <summary>
        /// Both constructors set this to the creation time, and DateString carries it in XML.
        /// </summary>
        [XmlIgnore]
        public System.DateTime Date { get; set; }

        [XmlElement("DT")]
        [DefaultValue("")]
        public string DateString
        {
            get
            {
                if (Date == System.DateTime.MinValue)
                    return string.Empty;
                return Date.ToString("dd.MM.yyyy HH:mm:ss");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    Date = System.DateTime.MinValue;
                else
                {
                    try
                    {
                        Date = System.DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", null);
                    }
                    catch (System.FormatException)
                    {
                        Date = System.DateTime.Parse(value);
                    }
                }
            }
        }

        [XmlElement("IU")]
        [DefaultValue(-1)]
        public long IdentificationID { get; set; }

        [XmlElement("AU")]
        [DefaultValue(-1)]
        public long AutentificationID { get; set; }

        [XmlElement("SU")]
        [DefaultValue(-1)]
        public long StartChduID { get; set; }

        public byte[] ToBytes()
        {
            return BConvert.GetObjectBytes(this);
        }
    }
}
