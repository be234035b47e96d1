/*
 * Reads and writes messages on a block storage device over a serial port using fixed 8-byte
 * commands, and keeps a cached summary of the device's newest state in StoredInfo. Each message is
 * stored as a run of consecutive blocks, each with a 4-byte index giving message type, part and a
 * running number, and each write ends with a stamp block that marks the message as complete.
 * StartDevice must run before status checks, writes or lookups that use StoredInfo: it opens the
 * port and rebuilds StoredInfo from the newest stamp on the device. After that, each write updates
 * StoredInfo in memory. Lookups walk the blocks backward from the last used block, using each
 * block's running number to jump to message starts. Forward scans move from the recorded start
 * block and feed the filter, list and file export methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using PrireTia.Common;
using System.IO;
using PrireTia.WebClient;

namespace PrireTia.CHDU
{
    public class ChduDriver
    {
        #region Members
        public const Boolean DISABLED = false;
        SerialPort _port;
        /// <summary>
        /// Read again on every OpenPort, so changed port, block size and printer settings only take
        /// effect when the port is reopened.
        /// </summary>
        ConfigFileChdu _configFile;
        /// <summary>
        /// Null until StartDevice creates it, and GetStatus, CreateMessageStamp, WriteMessage,
        /// ReadLastFailMessage, the receipt-number lookup and the scans all read it, so StartDevice
        /// must run before any of them.
        /// </summary>
        ChduInfo _info;
        #endregion Members

        #region Constructor

        public ChduDriver() : this("")
        {
        }
        public ChduDriver(string configFile)
        {
            _port = new SerialPort();
            // Default chunk size for WriteMessageBlock until OpenPort replaces it with the
            // configured value; the constructor does no device I/O.
            BlockSize = 500;
            _configFile = new ConfigFileChdu(configFile);
        }
        
        #endregion Constructor

        #region Properties

        internal SerialPort Port
        {
            get
            {
                return _port;
            }
        }

        internal string StartSerialNumber { get; private set; }
        /// <summary>
        /// Set to true when a LockChdu service message is written or is found as the newest message
        /// by StartDevice; this class never sets it back, and CheckLock turns it into an exception.
        /// </summary>
        internal Boolean LockCHDU { get; set; }

        public Boolean IsConnected { get { return _port.IsOpen; } }
        public int BlockSize { get; private set; }
        internal ChduInfo StoredInfo { get { return _info; } private set { _info = value; } }

        /// <summary>
        /// Static, so shared by every driver instance; GetMessages, ExportBlocks and ExportMessages
        /// update these on each step so the scan position and the total can be read from outside
        /// while a long scan runs.
        /// </summary>
        public static long CurrentBlockIndex { get; private set; }
        public static long UsedBlocks { get; private set; }
        #endregion Properties

        #region Start Stop

        private void OpenPort()
        {
            // Going through StopDevice rather than a bare Close means CheckLastBlock runs on the
            // old connection first and may append a FailBlock message.
            if (IsConnected)
                StopDevice();

            try
            {
                _port.PortName = _configFile.GetPortName();
                _port.BaudRate = _configFile.GetBaudRate();
                _port.StopBits = _configFile.GetStopBits();
                _port.Parity = _configFile.GetParity();
                _port.DataBits = _configFile.GetDataBits();
                _port.ReadTimeout = _configFile.GetReadTimeout();
                _port.WriteTimeout = _configFile.GetWriteTimeout();

                // Taken from the configuration before Open, so the new chunk size is in place even
                // if opening then fails.
                BlockSize = _configFile.GetBlockSize();

                _port.Open();

                // The printer commands go over the port just opened, so they must follow Open; a
                // configured value of -1 leaves that printer setting untouched, and any other
                // check-ready value counts as true when nonzero.
                if (_configFile.GetPrinterBaudRate() != -1)
                    SetPrinterBaudRate(_configFile.GetPrinterBaudRate());

                if (_configFile.GetPrinterCheckReady() != -1)
                    SetPrinterCheckReady(_configFile.GetPrinterCheckReady() != 0);
            }
            catch (Exception e)
            {
                // Any failure in this block is rethrown as ConnectingError with the port name,
                // including a failing printer command sent after Open succeeded.
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.ConnectingError, String.Format("Nepodarilo sa pripojiť CHDÚ na port {0} \n{1}", _port.PortName, e.Message));
            }
        }

        /**
         * Nacitanie pozicie poziciu na disku
         * */
        internal void StartDevice()
        {
            // OpenPort also reapplies configuration; the rest of this method rebuilds StoredInfo
            // from the last used block, which decides whether the previous session ended with a
            // complete message.
            OpenPort();
            try
            {
                StoredInfo = new ChduInfo();
                // With an empty device this is -1, so StoredInfo keeps its freshly built values
                // and only the lock check below runs.
                long lastBlockIndex = GetUsedBlockCount() - 1;

                if (lastBlockIndex >= 0)
                {
                    ChduMessage lastMessage = null;
                    ChduBlockIndex blockIndex = ReadBlockIndex(lastBlockIndex);
                    // A last block that is not a stamp means a write stopped part way through a
                    // message, so StoredInfo is restored from the newest readable stamp before it,
                    // and a FailBlock service message is appended so the device ends with a stamp
                    // again.
                    if (!blockIndex.IsStampMessage) //prerusenie stavu
                    {
                        // nacitanie posledneho stamp bloku
                        MessageStamp stamp = ReadLastStampBlock(lastBlockIndex - 1);
                        if (stamp != null)
                            LoadStoredInfo(stamp);
                        ServiceMessage mess = new ServiceMessage(EServiceMessage.FailBlock, String.Empty);
                        // This goes through WriteMessage, which checks the serial number for every
                        // type but StartCHDU, so a changed device makes StartDevice throw here;
                        // WriteMessage builds its own block index and only reuses the message
                        // type.
                        WriteBytes(new ChduBlockIndex(true, EMessageType.ServiceMessage, EMessagePart.Request, blockIndex.BlockNumber+1), mess.GetBytes(), false);                        
                    }
                    else //v poriadku
                    {
                        // The last block is a stamp, and ReadMessage moves back to that message's
                        // first block before reading forward to it.
                        lastMessage = ReadMessage(lastBlockIndex);
                        if (lastMessage.StartBlockIndex.MessageType == EMessageType.ServiceMessage)
                        {
                            ServiceMessage service = BConvert.GetObject(lastMessage.RequestData, typeof(ServiceMessage)) as ServiceMessage;
                            // A LockChdu service message as the newest message marks the device
                            // as locked. CheckLock below then makes StartDevice throw.
                            if (service != null && service.ID == (int)EServiceMessage.LockChdu)
                                LockCHDU = true;
                        }
                     
                        // The newest message's stamp carries the positions and counters valid
                        // after the last complete write.
                        LoadStoredInfo(lastMessage.Stamp);
                    }
                }
                
                // Runs for every branch, including an empty device, so a lock found above stops
                // StartDevice with an exception.
                CheckLock();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void LoadStoredInfo(MessageStamp stamp)
        {            
            // A null stamp leaves StoredInfo as it was; for a real stamp the three positions are
            // not copied blindly but rechecked on the device, each possibly searching backward,
            // which costs several serial round trips.
            if (stamp != null)
            {
                StoredInfo.StartChduID = GetStartBlockID(stamp.StartChduID);
                StoredInfo.AutentificationID = GetAuthDataBlockID(stamp.AutentificationID);
                StoredInfo.IdentificationID = GetIdentificationBlockID(stamp.IdentificationID);

                StoredInfo.LastFailBlock = stamp.LastFailBlock;
                StoredInfo.FailCounts = stamp.FailCounts;
                StoredInfo.OldestFailBlock = stamp.OldestFailBlock;
                StoredInfo.LastWriteDate = stamp.Date;
                StoredInfo.LastOfflineNumber = stamp.LastOfflineNumber;
                StoredInfo.LastReceiptNumber = stamp.LastReceiptNumber;
                StoredInfo.LastReceiptDate = stamp.LastReceiptDate;
            }                        
        }

        public void StopDevice()
        {
            // A closed port is a no-op; otherwise the finally closes the port even when
            // CheckLastBlock throws, and that exception still reaches the caller.
            if (IsConnected)
            {
                try
                {
                    CheckLastBlock();
                }
                finally
                {
                    _port.Close();
                }
            }
        }

        public void ResetDevice()
        {
            // Closing first keeps OpenPort from calling StopDevice, so no FailBlock check runs,
            // and StoredInfo keeps its loaded values; only a disconnected driver gets a full
            // StartDevice that reloads StoredInfo.
            if (IsConnected)
            {
                _port.Close();
                OpenPort();
            }
            else
                StartDevice();
        }

        public CHDUState GetStatus(CHDUCheckOptions checkOptions, DateTime issueDate)
        {
            CHDUState state = new CHDUState();
            // The checks below run in a fixed order and the first failing one throws: connection,
            // version read, missing start, authentication and identification positions (-1), lock,
            // serial number, then CheckLastBlock, which may write to the device.
            if (!IsConnected)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.NotConnected, "Nie je pripojené CHDU");

            // nacitanie verzie
            state.Version = GetVersion();            
            // nacitanie najstarsej nezaslanej
            state.OldestUnsendDate = StoredInfo.OldestFailBlock;
            //kontrolujeme startovaciu sekvenciu
            if (StoredInfo.StartChduID == -1)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.BadStartBlock, "Nesprávna inicializácia CHDU");
            //kontrolujeme autentifikacne
            if (StoredInfo.AutentificationID == -1)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.MissingAuthData, "Nenahrané autentifikačné údaje");
            //kontrolujeme identifikacne
            if (StoredInfo.IdentificationID == -1)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.MissingIdentityData, "Nenahrané identifikačné údaje");
            // overime zablokovanost
            CheckLock();
            // overime serove cislo
            CheckSerialNumber();
            // overime stav uzla
            CheckLastBlock();
           
            //skontrolujeme ci je datum vystavenia väčší ako je datum posledného dokladu
            if ((checkOptions & CHDUCheckOptions.ReceiptData) > 0 && issueDate  < StoredInfo.LastReceiptDate)
                throw new PrireTiaException((int)PrireTiaErrorCode.SendReceipt.IssueDateMismatch, "Dátum vystavenia dokladu je skorší ako dátum predchádzajúceho.");

            // A warning, not an error: for example, an issue date 96 hours and one minute after
            // the last write adds BigDifferenceDates, while 96 hours exactly does not.
            if (issueDate > StoredInfo.LastWriteDate.AddHours(96))
                state.AddWarning(PrireTiaWarningCode.BigDifferenceDates, "AKtuálny doklad je vystavený po 96 hodinách");

            // Sends another device command; error replies throw from ExecuteCommand, and only a
            // well-formed reply that is not "+1" leads to this warning.
            if (!IsPrinterReady())
                state.AddWarning(PrireTiaWarningCode.NotConnectPrinter, "Nie je pripojená tlačiareň");

            state.LastWriteDate = StoredInfo.LastWriteDate;
            state.LastOfflineNumber = StoredInfo.LastOfflineNumber;
            state.LastReceiptDate = StoredInfo.LastReceiptDate;
            state.LastReceiptNumber = StoredInfo.LastReceiptNumber;
            // Receipt numbers restart each calendar month: a last receipt numbered 41 in the same
            // month and year as the issue date gives 42, while an issue date in the following
            // month gives 1.
            if (state.LastReceiptDate.Year == issueDate.Year && state.LastReceiptDate.Month == issueDate.Month)
                state.NextReceiptNumber = StoredInfo.LastReceiptNumber + 1;
            else
                state.NextReceiptNumber = 1;
            state.FailCounts = StoredInfo.FailCounts;
            state.LastFailBlock = StoredInfo.LastFailBlock;
            return state;
        }
    
        private void CheckLock()
        {
            // Used before status checks, on start and before every write except StartCHDU.
            if (LockCHDU)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.LockCHDU, "CHDU je zablokované");
        }
        
        private void CheckSerialNumber()
        {
            // The first call with no stored identifier records the device's serial number in the
            // application settings and saves it, and later calls compare against that saved value
            // as text.
            if (String.IsNullOrEmpty(global::PrireTia.Properties.Settings.Default.CHDUID))
            {
                global::PrireTia.Properties.Settings.Default.CHDUID = GetSerialNumber();
                global::PrireTia.Properties.Settings.Default.Save();
            }

            // Asks the device again; a different answer, including one from a replaced device,
            // throws ChangedCHDU.
            if (global::PrireTia.Properties.Settings.Default.CHDUID != GetSerialNumber())
            {
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.ChangedCHDU, "Bolo vymenené CHDU, alebo CHDU nekomunikuje správne");
            }
        }

        private void CheckLastBlock()
        {
            // With no used blocks there is nothing to check.
            long lastBlockIdx = GetUsedBlockCount() - 1;
            if (lastBlockIdx < 0)
                return;

            ChduBlockIndex blockIndex = ReadBlockIndex(lastBlockIdx);
            // A non-stamp last block means an incomplete message, so a FailBlock service message
            // is written; being a full message, it ends with its own stamp, so the device again
            // ends on a stamp.
            if (!blockIndex.IsStampMessage)
            {
                ServiceMessage mess = new ServiceMessage(EServiceMessage.FailBlock, String.Empty);
                WriteBytes(new ChduBlockIndex(true, EMessageType.ServiceMessage, EMessagePart.Request, blockIndex.BlockNumber + 1), mess.GetBytes(), false);
            }
        }
            
        internal MessageStamp CreateMessageStamp()
        {
            // Starts a stamp from the cached StoredInfo values; WriteMessage uses this for any
            // type but StartCHDU when the message has no stamp.
            return new MessageStamp(StoredInfo);
        }

        internal MessageStamp GetValidatedStamp(MessageStamp stamp)
        {
            // Overwrites the tracked positions, counters and receipt data with the cached values
            // and stamps the current time, leaving the caller's receipt number and fail-chain
            // fields as passed.
            stamp.OldestFailBlock = StoredInfo.OldestFailBlock;

            stamp.LastReceiptNumber = StoredInfo.LastReceiptNumber;
            stamp.LastReceiptDate = StoredInfo.LastReceiptDate;
            stamp.LastOfflineNumber = StoredInfo.LastOfflineNumber;
            stamp.Date = DateTime.Now;
            stamp.IdentificationID = StoredInfo.IdentificationID;
            stamp.AutentificationID = StoredInfo.AutentificationID;
            stamp.StartChduID = StoredInfo.StartChduID;
            // A stamp that does not point back to an earlier fail block starts with a zero fail
            // count.
            if (stamp.BeforeFailBlock == -1)
                stamp.FailCounts = 0;

            return stamp;
        }


        #endregion Start Stop

        #region Execute Commands

        private List<Byte> ReadData(Boolean readNext)
        {
            List<Byte> bytes = new List<Byte>(8);
            try
            {
                // The 8-byte header is read one byte at a time, and each ReadByte can block for up
                // to the port's ReadTimeout.
                for (int i = 0; i < 8; i++)
                {
                    int b = _port.ReadByte();
                    bytes.Add((Byte)b);
                }

                if (readNext)
                {
                    // The payload length comes from header bytes 2 and 3 as converted by
                    // BConvert.BytesToLong; a value of 500, for example, means 500 more
                    // single-byte reads.
                    long second = BConvert.BytesToLong(bytes.GetRange(2, 2));

                    for (int i = 0; i < second; i++)
                    {
                        int b = _port.ReadByte();
                        bytes.Add((Byte)b);
                    }
                }
            }
            catch (TimeoutException)
            {
                // A timeout during the header or the payload is reported the same way as a
                // device-side ED reply.
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.TimeoutDataBlock, "ED - Time out dátového bloku");
            }

            return bytes;
        }

        /// <summary>
        /// Sends a raw command and reads the reply. Only an "RD" command reads a data payload after
        /// the 8-byte header. A reply starting with one of the two-letter codes ET, ED, EB, ER, EP
        /// or EC is turned into a PrireTiaException with its own code, so callers only ever see
        /// successful replies.
        /// </summary>
        private List<Byte> ExecuteCommand(List<Byte> commandBytes)
        {
            DateTime start = DateTime.Now;
            Byte[] bb = commandBytes.ToArray();
            _port.Write(bb, 0, bb.Length);

            // Only a command whose first two bytes are "RD" (ReadBlockData) gets its payload read;
            // for every other command exactly the 8-byte header is consumed.
            List<Byte> resultBytes = ReadData(BConvert.BytesToString(commandBytes.GetRange(0,2)) == "RD");


            if (resultBytes.Count < 2)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.NoResponseData, "Neprišla odpoveď z CHDÚ");
            switch (BConvert.BytesToString(resultBytes.GetRange(0, 2)))
            {
                case "ET" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.TimeoutCommand, "ET - Time out príkazu");
                case "ED" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.TimeoutDataBlock, "ED - Time out dátového bloku");
                case "EB" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.BadCommand, "EB - Neznámy príkaz, prišiel príkaz, ktorý nie je v zozname povolených príkazov");
                case "ER" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.ParameterOutOfRange, "ER - Parameter mimo povolený rozsah");
                case "EP" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidParameter, "EP - Nesprávny parameter");
                case "EC" : throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.CTS, "EC - CTS error");
            }
            return resultBytes;
           
        }
        /**
         * Metoda spracuva prikazy
         * */
        public List<Byte> ExecuteCommand(String command, Encoding encoding)
        {
            List<Byte> commandBytes = new List<Byte>();
            // The string is sent as-is with no terminator or length, so callers build the whole
            // 8-character command themselves.
            commandBytes.AddRange(encoding.GetBytes(command));
            return ExecuteCommand(commandBytes);
        }
        public List<Byte> ExecuteCommand(String command)
        {
            // The commands used here are plain ASCII, for which UTF-8 gives the same bytes.
            return ExecuteCommand(command, Encoding.UTF8);
        }

        #endregion Execute commands

        #region Device data

        internal String GetVersion()
        {
            // TRxxxxxx
            List<Byte> result = ExecuteCommand("TRxxxxxx");
            if (result.Count == 8)
            {
                // Header bytes 2 and 3 form a number whose first digit is put before a dot: 123
                // becomes "1.23", and a single digit 7 becomes "7.".
                String version = BConvert.BytesToLong(result.GetRange(2, 2)).ToString();
                return version.Substring(0, 1) + "." + version.Substring(1);
            }
            throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa načítať verziu CHDU");
        }

        public Boolean IsPrinterReady()
        {
            List<Byte> result = ExecuteCommand("TRxxxxxx");
            // True only for a well-formed reply starting with '+' and '1'; device error replies
            // never reach this line because ExecuteCommand throws on them.
            return (result.Count == 8 && result[0] == '+' && result[1] == '1');
        }
        internal void SetPrinterBaudRate(int baudRate)
        {
            // The range keeps the rate within six digits, so for example 9600 becomes the
            // eight-character command "S2009600".
            if (baudRate > 999999 || baudRate < 0)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidParameter, "Komunikačná rýchlosť tlačiarne je mimo povolený rozsah");

            if (ExecuteCommand("S2" + baudRate.ToString().PadLeft(6, '0')).Count != 8)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa nastaviť komunikačnú rýchlosť tlačiarne na hodnotu " + baudRate.ToString());
        }

        internal void SetPrinterCheckReady(Boolean checkReady)
        {
            // Seven fixed characters plus one digit make the eight-character command.
            if (ExecuteCommand("VT00000" + (checkReady? "0":"1")).Count != 8)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa nastaviť kontrolu pripravenosti tlačiarne");
        }
        public bool GetPrinterCheckReady()
        {
            List<Byte> result = ExecuteCommand("TRxxxxxx");
            if (result.Count == 8)
                return BConvert.BytesToLong(result.GetRange(0, 2)) != 0;
            throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa zistiť kontrolu pripravenosti tlačiarne");
        }
        public String GetSerialNumber()
        {
            // Trxxxxxx
            List<Byte> result = ExecuteCommand("Trxxxxxx");
            // Note the lowercase second letter; header bytes 4 to 7 hold the number, returned as
            // decimal text.
            if (result.Count == 8)
                return BConvert.BytesToLong(result.GetRange(4, 4)).ToString();
            throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa načítať sériové číslo CHDU");
        }

        /**
         * Nacitanie pozicie posledneho zapisaneho ID na disku
         * */
        public long GetUsedBlockCount()
        {
            List<Byte> result = ExecuteCommand("TRxxxxxx");
            // Header bytes 4 to 7; block numbers run from 0 to this count minus one, which is what
            // the range checks in the Get*BlockID methods assume.
            if (result.Count == 8)
                return BConvert.BytesToLong(result.GetRange(4, 4));
            throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidExecutionCommand, "Nepodarilo sa načítať kapacitu CHDU");           
        }


        /**
         * Najdenie pozicie posledneho stamp bloku 
         * 
         * @startBlock - ak je -1, tak sa vzme aktualne pocet zapisovakych blokov 
         * */
        private long FindLastBlock(EMessageType[] typesBlock, long startBlock, bool onlyToInitialize)
        {            
            if (startBlock == -1)
                startBlock = GetUsedBlockCount() - 1;

            long block = startBlock;
            // The loop stops once block reaches 0, so block 0 itself is never examined and a
            // search that gets there returns -1.
            while (block > 0)
            {
                ChduBlockIndex blockIndex = ReadBlockIndex(block);
                // A match in a later block of a message is mapped back to its first block,
                // treating BlockNumber as the block's 1-based position within its message: a match
                // at block 120 with BlockNumber 3 returns 118.
                if (typesBlock.Contains(blockIndex.MessageType))
                {
                    if (blockIndex.IsStartMessage)
                        return block;
                    else
                        return block - blockIndex.BlockNumber + 1; // poradove cislo bloku od ktore sa zacina zapisovat
                }

                // With onlyToInitialize, reaching a StartCHDU block that was not searched for
                // stops the search, so only messages after the newest start sequence are found.
                if (onlyToInitialize && blockIndex.MessageType == EMessageType.StartCHDU)
                    return -1;

                // Jumps back by the block's number to reach the previous message's last block:
                // from 120 with BlockNumber 3 the next block checked is 117.
                block -= blockIndex.BlockNumber;
            }   
            return -1;
        }

        private long FindLastBlock(EMessageType typeBlock, long startBlock, bool onlyToInitialize)
        {
            return FindLastBlock(new EMessageType[]{typeBlock}, startBlock, onlyToInitialize);
        }

        private long FindLastBlock(EMessageType typeBlock, bool onlyToInitialize)
        {
            // Starts from the last used block.
            return FindLastBlock(typeBlock, -1, onlyToInitialize);            
        }

        /*
        * hlada zaciatok od blokov
        */
        private long FindMessageStartBlock(long blockID)
        {
            ChduBlockIndex blockIndex = ReadBlockIndex(blockID);
            // Same arithmetic as FindLastBlock: block 57 with BlockNumber 4 gives start block 54.
            if (blockIndex.IsStartMessage)
                return blockID;

            return blockID - blockIndex.BlockNumber + 1;
        }

        private long FindLastFailBlock(long startBlock)
        {
            // Returns the newest failed login message's start block, or -1; when the newest match
            // is a ReLoginDocumentSuccess with a stamp, that stamp's BeforeFailBlock is returned
            // instead, and -1 there means no open fail remains.
            long lastFail = FindLastBlock(new EMessageType[] { EMessageType.LoginDocumentFail, EMessageType.ReLoginDocumentFail, EMessageType.ReLoginDocumentSuccess }, startBlock, true);
            if (lastFail != -1)
            {
                ChduMessage message = ReadMessage(lastFail);
                if (message.StartBlockIndex.MessageType == EMessageType.ReLoginDocumentSuccess)
                {
                    
                    MessageStamp stampFrom = message.Stamp;
                    if (stampFrom != null)
                    {
                        return stampFrom.BeforeFailBlock;
                    }
                }
                else
                {
                    return lastFail;
                }
            }

            return lastFail;
        }

        private long FindLastParagon()
        {
            // Searches from the last used block back to the newest start sequence for the newest
            // failed login message and returns its start block, or -1.
            long lastParagon = FindLastBlock(new EMessageType[] { EMessageType.LoginLocationFail, EMessageType.LoginDocumentFail }, -1, true);
            if (lastParagon != -1)
            {
                ChduMessage message = ReadMessage(lastParagon);
                if (message.StartBlockIndex.MessageType == EMessageType.ReLoginDocumentSuccess)
                {
                    MessageStamp stampFrom = message.Stamp;
                    if (stampFrom != null)
                    {
                        return stampFrom.BeforeFailBlock;
                    }
                }
                else
                {
                    return lastParagon;
                }
            }

            return lastParagon;
        }

        private long FindLastDoklad()
        {
            // Same search as FindLastParagon, widened to successful login messages as well.
            long lastDoklad = FindLastBlock(new EMessageType[] { EMessageType.LoginLocationFail, EMessageType.LoginDocumentFail, EMessageType.LoginDocumentSuccess, EMessageType.LoginLocationSuccess }, -1, true);
            if (lastDoklad != -1)
            {
                ChduMessage message = ReadMessage(lastDoklad);
                if (message.StartBlockIndex.MessageType == EMessageType.ReLoginDocumentSuccess)
                {
                    MessageStamp stampFrom = message.Stamp;
                    if (stampFrom != null)
                    {
                        return stampFrom.BeforeFailBlock;
                    }
                }
                else
                {
                    return lastDoklad;
                }
            }

            return lastDoklad;
        }
        
        private Boolean IsValidStartChdu(long blockID)
        {
            try
            {
                // Any failure while reading the message, converting its request data or checking
                // the key gives false.
                InitializationDriverData start = BConvert.GetObject(ReadMessage(blockID).RequestData, typeof(InitializationDriverData)) as InitializationDriverData;
                if (start != null)
                {
                    start.BlockID = blockID;
                    if (start.IsValidKey(GetSerialNumber()))
                        return true;
                }
            }
            catch(Exception)
            {
                return false;
            }
            return false;
        }

        private long GetStartBlockID(long blockID)
        {
            long testBlockID = blockID;
            long lastBlockID = GetUsedBlockCount();

            // The stamp's value is kept only if it lies within the used blocks and still holds a
            // valid StartCHDU start block; otherwise the newest StartCHDU is searched for, and -1
            // is returned if none exists or the one found fails the key check.
            if (testBlockID >= 0 && testBlockID < lastBlockID)
            {
                ChduBlockIndex blockIndex = ReadBlockIndex(testBlockID);
                if (blockIndex.MessageType == EMessageType.StartCHDU && blockIndex.IsStartMessage &&
                    IsValidStartChdu(testBlockID))
                    return testBlockID;
            }
            testBlockID = FindLastBlock(EMessageType.StartCHDU, true);
            
            if (testBlockID != -1 && !IsValidStartChdu(testBlockID))
                return -1;
                
            return testBlockID;
        }
        private void SetStartBlockID(long blockID)
        {
            // These three setters only change StoredInfo; nothing is written to the device.
            StoredInfo.StartChduID = blockID;
        }

        private long GetAuthDataBlockID(long blockID)
        {
            long testBlockID = blockID;
            long lastBlockID = GetUsedBlockCount();

            // Same scheme as GetStartBlockID without a key check; the fallback search stops at the
            // newest StartCHDU, so authentication data written before it is not found.
            if (testBlockID >= 0 && testBlockID < lastBlockID)
            {
                ChduBlockIndex blockIndex = ReadBlockIndex(testBlockID);
                if (blockIndex.MessageType == EMessageType.AuthData && blockIndex.IsStartMessage)
                    return testBlockID;
            }
            testBlockID = FindLastBlock(EMessageType.AuthData, true);
            
           
            return testBlockID;
        }
        private void SetAuthDataBlockID(long blockID)
        {
            StoredInfo.AutentificationID = blockID;
        }

        private long GetIdentificationBlockID(long blockID)
        {
            long testBlockID = blockID;
            long lastBlockID = GetUsedBlockCount();

            // Same scheme as GetAuthDataBlockID for identification data.
            if (testBlockID >= 0 && testBlockID < lastBlockID)
            {
                ChduBlockIndex blockIndex = ReadBlockIndex(testBlockID);
                if (blockIndex.MessageType == EMessageType.IdentityData && blockIndex.IsStartMessage)
                    return blockID;
            }

            testBlockID = FindLastBlock(EMessageType.IdentityData, true);
            return testBlockID;
        }
        private void SetIdentificationBlockID(long blockID)
        {
            StoredInfo.IdentificationID = blockID;
        }

        private ChduBlockIndex ReadBlockIndex(long blockId)
        {
            List<Byte> commandBytes = new List<Byte>();
            commandBytes.AddRange(Encoding.ASCII.GetBytes("RIxx"));
            // Four command letters plus a 4-byte block number make the 8-byte command; the reply's
            // bytes 4 to 7 hold that block's index.
            commandBytes.AddRange(BConvert.LongToBytes(blockId, 4));
            List<Byte> result = ExecuteCommand(commandBytes);
            return new ChduBlockIndex(result.GetRange(4, 4).ToArray());
        }

        private Byte[] ReadBlockData(long blockId)
        {
            List<Byte> commandBytes = new List<Byte>();
            commandBytes.AddRange(Encoding.ASCII.GetBytes("RDxx"));
            commandBytes.AddRange(BConvert.LongToBytes(blockId, 4));
            List<Byte> result = ExecuteCommand(commandBytes);
            // Drops the 8-byte reply header so only the block payload remains.
            if (result.Count > 0)
                result.RemoveRange(0, 8);
            return result.ToArray();
        }

        public ChduBlockData ReadBlock(long blockId)
        {
            // Two device round trips per block, one for the index and one for the data.
            ChduBlockIndex blockIndex = ReadBlockIndex(blockId);
            Byte[] blockData = ReadBlockData(blockId);
            return new ChduBlockData(blockId, blockIndex, blockData);
        }

        public ChduMessage ReadMessage(long blockId)
        {
            if (blockId < 0)
                throw new Exception(String.Format("Nie je možné čítať blok s poradovým číslom {0}", blockId));
            // A block number in the middle of a message is moved to its first block, so any block
            // of a message can be passed in.
            blockId = FindMessageStartBlock(blockId);
            if (blockId < 0)
                throw new Exception(String.Format("Nie je možné čítať blok s poradovým číslom {0}", blockId));

            ChduMessage message = null;
            long startStamp = blockId;
            Boolean end = false;

            long usedBlocks = GetUsedBlockCount();
            while (!end)
            {
                ChduBlockData block = ReadBlock(blockId);
                if (message == null)
                    message = new ChduMessage(blockId, block.BlockIndex);

                message.AddBlock(block);

                // Reading stops after a stamp block, or after a new non-service start block is met
                // past the first block; in both cases that block has already been added to the
                // message.
                if (block.BlockIndex.IsStampMessage ||
                    (block.BlockIndex.IsStartMessage && startStamp != blockId && block.BlockIndex.MessageType != EMessageType.ServiceMessage))
                    end = true;

                // Every block must have the first block's type or be a service block; anything
                // else throws InvalidStoredMessage.
                if (block.BlockIndex.MessageType != message.StartBlockIndex.MessageType && block.BlockIndex.MessageType != EMessageType.ServiceMessage)
                {
                    throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.InvalidStoredMessage, "Správa nie je korektne uložená");
                }

                blockId++;
                // BlockCount grows once per block read, stamp included, which the forward scans
                // use to skip to the next message.
                message.BlockCount++;
            }
            return message;
        }

        public ChduMessage ReadMessage(int receiptNumber, int year, int month)
        {
            long end = GetUsedBlockCount() - 1;
            // Walks backward from the last used block and stops at the recorded start sequence, so
            // receipts written before it are never found.
            while (end > StoredInfo.StartChduID)
            {
                ChduBlockData block = ReadBlock(end);
                if (block.BlockIndex.MessageType == EMessageType.LoginDocumentFail || block.BlockIndex.MessageType == EMessageType.LoginDocumentSuccess)
                {
                    // Only document login blocks are tried, and their raw data is converted to a
                    // stamp.
                    MessageStamp stamp = BConvert.GetObject(block.Data.ToList(), typeof(MessageStamp)) as MessageStamp;
                    if (stamp != null && stamp.ReceiptNumber == receiptNumber)
                    {
                        // The month and year come from the stamp's LastReceiptDate; a matching
                        // number in another month or year is skipped, and null is returned when
                        // nothing matches.
                        if (stamp.LastReceiptDate.Month == month && stamp.LastReceiptDate.Year == year)
                        {
                            return ReadMessage(block.ID);
                        }
                    }                    
                }
                // Uses the same backward jump by block number as FindLastBlock.
                end -= block.BlockIndex.BlockNumber;
            }

            return null;
        }

        public String ReadMessage(EMessageType type)
        {
            return ReadMessage(type, EMessagePart.Request);
        }
        /// <summary>
        /// Authentication and identification data use the positions kept in StoredInfo. Other
        /// types, or a -1 position, fall back to a backward search, and 4002 is thrown when none is
        /// found. Any part not listed returns null.
        /// </summary>
        public String ReadMessage(EMessageType type, EMessagePart part)
        {
            long position = -1;
            if (type == EMessageType.AuthData)
                position = StoredInfo.AutentificationID;
            else if (type == EMessageType.IdentityData)
                position = StoredInfo.IdentificationID;

            if (position == -1)
                position = FindLastBlock(type, true);

            if (position == -1)
                throw new PrireTiaException((int)PrireTiaErrorCode.Chdu.MissingMessage, String.Format("Správa {0} nie je zapísaná na CHDÚ", type.ToString()));

            ChduMessage message = ReadMessage(position);
            if (part == EMessagePart.Request)
                return message.Request;
            else if (part == EMessagePart.Response)
                return message.Response;
            else if (part == EMessagePart.Print)
                return message.PrintMessage;

            return null;
        }
        public MessageStamp ReadMessageStamp(EMessageType type)
        {
            // Returns null rather than throwing when no message of the type exists after the
            // newest start sequence.
            long position = FindLastBlock(type, true);
            if (position == -1)
                return null;

            return ReadMessage(position).Stamp;
        }

        public Byte[] ReadMessageBytes(EMessageType type)
        {
            return ReadMessageBytes(type, EMessagePart.Request);
        }
        public Byte[] ReadMessageBytes(EMessageType type, EMessagePart part)
        {
            // SendLogo messages always give null here.
            if (type == EMessageType.SendLogo)
                return null;

            long position = FindLastBlock(type, true);
            if (position == -1)
                return null;

            ChduMessage message = ReadMessage(position);
            if (part == EMessagePart.Request)
                return message.RequestData.ToArray();
            else if (part == EMessagePart.Response)
                return message.ResponseData.ToArray();
            else if (part == EMessagePart.Print)
                return message.PrintMessageData.ToArray();

            return null;
        }

        public ChduMessage ReadLastFailMessage()
        {
            // Uses the cached position, so it reflects the last write or StartDevice rather than a
            // fresh search.
            if (StoredInfo.LastFailBlock != -1)
                return ReadMessage(StoredInfo.LastFailBlock);
            return null;
        }

        //vyhlada prvu fail spravu, pouziva sa pri pripojovani a zistovani najstarsieho neposlate dotaz
        private ChduMessage ReadFirstFailMessage(ChduMessage lastMessage)
        {
            // Follows each stamp's BeforeFailBlock pointer backward and returns the message at the
            // end of that chain, the one whose stamp points to -1 or is missing.
            while (lastMessage.Stamp != null && lastMessage.Stamp.BeforeFailBlock != -1)
            {
                ChduMessage next = ReadMessage(lastMessage.Stamp.BeforeFailBlock);
                if (next != null && next.Stamp != null && lastMessage.Stamp.BeforeFailBlock != -1)
                    lastMessage = next;
                else
                    return lastMessage;
            }
            return lastMessage;
        }

        //Najdenie posledneho stampu volajuce v createsartblocku
        private MessageStamp ReadLastStampBlock(long startIndex)
        {
            try
            {
                // Steps back one block at a time, not by message; a stamp block whose data cannot
                // be converted is skipped, and any read error ends the search with null.
                while (startIndex >= 0)
                {
                    ChduBlockData data = ReadBlock(startIndex);
                    if (data.BlockIndex.IsStampMessage)
                    {
                        try
                        {
                            return BConvert.GetObject(data.Data.ToList(), typeof(MessageStamp)) as MessageStamp;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    startIndex--;
                }
            }
            catch (Exception )
            {
                return null;
            }
            return null;
        }
        #endregion Device data

        #region Write data
        private ResultWriteBlock WriteMessageBlock(ref ChduBlockIndex blockIndex, List<Byte> data, Boolean print)
        {
            ResultWriteBlock result = new ResultWriteBlock();

            int i = 0;
            int start = 0;
            // Vypocet poctu blokov potrebnych na zapis
            while (i <= data.Count / BlockSize)
            {
                start = i * BlockSize;
                // Ulozenie dat
                int length = Math.Min(BlockSize, data.Count - start); // volitelny blok
                List<Byte> commandBytes = new List<Byte>();
                if (print)
                    commandBytes.AddRange(Encoding.ASCII.GetBytes("DP"));
                else
                    commandBytes.AddRange(Encoding.ASCII.GetBytes("DS"));
                // Command layout: two letters, a 2-byte length, the 4-byte block index, then the
                // chunk itself.
                commandBytes.AddRange(BConvert.LongToBytes(length, 2));
                commandBytes.AddRange(blockIndex.Bytes);
                commandBytes.AddRange(data.GetRange(start, length));
                List<Byte> resultBytes = ExecuteCommand(commandBytes);

                // The device reply to the first chunk carries the block number where this part
                // starts, which callers record as positions.
                if (i == 0)
                    result.StartBlockID = BConvert.BytesToLong(resultBytes.GetRange(4, 4));
                i++;

                // Only the very first block keeps the start flag; after it a non-service message
                // continues at 2, because its first block may hold a receipt number instead of 1.
                // Since blockIndex is passed by ref, numbering then runs on across request,
                // response, print and stamp parts, so a 2-block request plus stamp gets start, 2
                // and 3.
                if (blockIndex.IsStartMessage)
                {
                    blockIndex.IsStartMessage = false;
                    if (blockIndex.MessageType == EMessageType.ServiceMessage)
                        blockIndex.ID++;
                    else
                        blockIndex.ID = 2;
                }
                else
                    blockIndex.ID++;

            }
            // Number of blocks written for this part.
            result.Count = i;
            return result;
        }

        
        public void WriteServiceMessage(EServiceMessage serviceType, String text)
        {
            ServiceMessage mess = new ServiceMessage(serviceType, text);
            WriteBytes(EMessageType.ServiceMessage, mess.GetBytes(), false);            
            // The flag is set only after the write succeeds; the LockChdu message itself is
            // stored, and later writes are then refused by CheckLock.
            if (serviceType == EServiceMessage.LockChdu)
                LockCHDU = true;
        }

        public void WriteMessage(ChduMessage message, Boolean print)
        {
            // StartCHDU skips the lock and serial-number checks; every other type is refused on a
            // locked or changed device.
            if (message.StartBlockIndex.MessageType != EMessageType.StartCHDU)
            {
                // overime zablokovanost
                CheckLock();
                CheckSerialNumber();
            }
            ResultWriteBlock result = new ResultWriteBlock();

            // An empty message writes nothing and leaves StoredInfo unchanged.
            if (message != null && !message.IsEmpty())
            {
                MessageStamp stamp = message.Stamp;
                if (stamp == null)
                {
                    // A StartCHDU message without its own stamp gets an empty stamp, and every
                    // other type gets one built from StoredInfo.
                    if (message.StartBlockIndex.MessageType == EMessageType.StartCHDU)
                        stamp = new MessageStamp();
                    else
                        stamp = CreateMessageStamp();
                }

                ChduBlockIndex blockIndex = new ChduBlockIndex(true, message.StartBlockIndex.MessageType, EMessagePart.Request, 0);

                // Document logins carry the receipt number in their first block's index, which is
                // what the receipt-number lookup and the numbering reset in WriteMessageBlock
                // depend on.
                if (message.StartBlockIndex.MessageType == EMessageType.LoginDocumentFail || message.StartBlockIndex.MessageType == EMessageType.LoginDocumentSuccess)  
                    blockIndex.ID = stamp.ReceiptNumber;
                else
                    blockIndex.ID = 1;

                // Parts are written back to back in this fixed order, and each is skipped when
                // empty.
                if (message.RequestData.Count > 0)
                {
                    blockIndex.MessagePart = EMessagePart.Request;
                    ResultWriteBlock.Join(ref result, WriteMessageBlock(ref blockIndex, message.RequestData, print));
                }

                if (message.ResponseData.Count > 0)
                {
                    blockIndex.MessagePart = EMessagePart.Response;
                    ResultWriteBlock.Join(ref result, WriteMessageBlock(ref blockIndex, message.ResponseData, print));
                }

                if (message.PrintMessageData.Count > 0)
                {
                    blockIndex.MessagePart = EMessagePart.Print;
                    ResultWriteBlock.Join(ref result, WriteMessageBlock(ref blockIndex, message.PrintMessageData, print));
                }
                // Service data keeps whichever message part the index last had.
                if (message.ServiceMessageData.Count > 0)
                {
                    ResultWriteBlock.Join(ref result, WriteMessageBlock(ref blockIndex, message.ServiceMessageData, print));
                }
                //'add stamp
                if(message.StartBlockIndex.MessageType == EMessageType.StartCHDU)
                {
                    // The stamp records where this message landed, and the matching cached
                    // position is updated to that block.
                    stamp.StartChduID = result.StartBlockID;
                    SetStartBlockID(stamp.StartChduID);
                    SetAuthDataBlockID(stamp.AutentificationID);
                    SetIdentificationBlockID(stamp.IdentificationID);
                }
                else if(message.StartBlockIndex.MessageType == EMessageType.IdentityData)
                {
                    stamp.IdentificationID = result.StartBlockID;
                    SetIdentificationBlockID(stamp.IdentificationID);
                }
                else if(message.StartBlockIndex.MessageType == EMessageType.AuthData)
                {
                    stamp.AutentificationID = result.StartBlockID;
                    SetAuthDataBlockID(result.StartBlockID);
                }
                //kontrolujeme ci nie je stamp prvy neposlany doklad
                else if (message.StartBlockIndex.MessageType == EMessageType.LoginDocumentFail || message.StartBlockIndex.MessageType == EMessageType.LoginLocationFail ||
                    message.StartBlockIndex.MessageType == EMessageType.ReLoginDocumentFail || message.StartBlockIndex.MessageType == EMessageType.ReLoginLocationFail)
                {
                    // A failed login records its own start block, and the first fail after a clean
                    // state (OldestFailBlock at MinValue) takes the stamp's LastReceiptDate as the
                    // oldest unsent date.
                    stamp.LastFailBlock = result.StartBlockID;
                    if (stamp.OldestFailBlock == DateTime.MinValue)
                        stamp.OldestFailBlock = stamp.LastReceiptDate;
                }


                // The stamp block is written last and always with print false; this closing block
                // is what ReadMessage, StartDevice and CheckLastBlock use to tell a complete
                // message from an interrupted one.
                blockIndex.MessagePart = EMessagePart.Stamp;

                ResultWriteBlock.Join(ref result, WriteMessageBlock(ref blockIndex, stamp.ToBytes().ToList() , false));

                //'nacitame znovu (ciri pre kontrolu prvej spravi v startBloku init)
                if (message.StartBlockIndex.MessageType == EMessageType.StartCHDU)
                    LoadStoredInfo(stamp);
                
                // Every successful write moves LastWriteDate, which GetStatus uses for its 96-hour
                // warning.
                StoredInfo.LastWriteDate = stamp.Date;
                switch (message.StartBlockIndex.MessageType)
                {
                    // Only login results copy fail and receipt counters into the cache; other
                    // types leave those values as they were.
                    case EMessageType.LoginDocumentSuccess:
                    case EMessageType.LoginLocationSuccess:
                    case EMessageType.ReLoginDocumentSuccess:
                    case EMessageType.ReLoginLocationSuccess:
                    case EMessageType.LoginDocumentFail:
                    case EMessageType.LoginLocationFail:
                    case EMessageType.ReLoginDocumentFail:
                    case EMessageType.ReLoginLocationFail:
                        StoredInfo.FailCounts = stamp.FailCounts;
                        StoredInfo.LastFailBlock = stamp.LastFailBlock;
                        StoredInfo.OldestFailBlock = stamp.OldestFailBlock;

                        StoredInfo.LastReceiptNumber = stamp.LastReceiptNumber;
                        StoredInfo.LastReceiptDate = stamp.LastReceiptDate;
                        StoredInfo.LastOfflineNumber = stamp.LastOfflineNumber;
                        break;
                }
            }
        }

        public void WriteMessage(EMessageType type, String request, String response, String printData, MessageStamp stamp, Boolean print)
        {
            // The block index passed here only supplies the message type; WriteMessage builds the
            // real index.
            ChduMessage message = new ChduMessage(-1, new ChduBlockIndex(true, type, EMessagePart.Request, 0));

            message.Request = request;
            message.Response = response;
            message.PrintMessage = printData;
            message.Stamp = stamp;

            WriteMessage(message, print);
        }

        public void WriteBytes(EMessageType type, Byte[] bytes, Boolean print)
        {
            ChduMessage message = new ChduMessage(-1, new ChduBlockIndex(true, type, EMessagePart.Request, 0));

            // The bytes become the request part; WriteMessage then adds a stamp.
            message.AddBlockData(EMessagePart.Request, bytes);
            WriteMessage(message, print);
        }

        public void WriteBytes(ChduBlockIndex blockIndex, Byte[] bytes, Boolean print)
        {
            // WriteMessage reuses only the message type from this index, not its number.
            ChduMessage message = new ChduMessage(-1, blockIndex);

            message.AddBlockData(EMessagePart.Request, bytes);
            WriteMessage(message, print);
        }

        public void PrintMessage(EMessageType type, String text, MessageStamp stamp)
        {
            // Writes the text as the request part with the print command letters, while the stamp
            // still goes out without them.
            WriteMessage(type, text, null, null, stamp, true);
        }

        #endregion Write data

        #region Filters                

        #endregion Filters

        #region Get messages by filter

        public List<ChduMessage> GetMessages(IChduFilter filter)
        {
            List<ChduMessage> result = new List<ChduMessage>();
            long lastIndex = GetUsedBlockCount();
            UsedBlocks = lastIndex;
            // Scans forward from the recorded start sequence, so blocks before it are never
            // listed.
            long actind = StoredInfo.StartChduID;
            while (actind < lastIndex)
            {
                CurrentBlockIndex = actind;
                try
                {
                    ChduMessage mess = ReadMessage(actind);

                    if (filter == null || filter.IsFilterSuccess(mess))
                        result.Add(mess);                    

                    // Jumps past the whole message just read; BlockCount of 0 still advances by
                    // one to avoid looping on the same block.
                    if (mess.BlockCount > 0)
                        actind += mess.BlockCount;
                    else
                        actind++;
                }
                catch (PrireTiaException)
                {
                    // A block that fails as a message is skipped one block at a time, while other
                    // exception types end the scan.
                    actind++;
                }
            }
            return result;
        }
        #endregion Get messages by filter

        #region Export

        public void ExportBlocks(String fileName, EChduSaveOptionsMode mode, String separator, Boolean startChdu)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                long lastIndex = GetUsedBlockCount();
                UsedBlocks = lastIndex;
                // startChdu limits the export to blocks from the recorded start sequence;
                // otherwise every block from 0 is written.
                long actind =  startChdu? StoredInfo.StartChduID : 0;
                

                if (mode == EChduSaveOptionsMode.Bytes)
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        while (actind < lastIndex)
                        {
                            CurrentBlockIndex = actind;
                            ChduBlockData data = ReadBlock(actind);

                            // BinaryWriter.Write(string) writes length-prefixed strings, so this
                            // file mixes prefixed text headers with the raw block bytes.
                            bw.Write(String.Format("{0}\n", "*".PadLeft(50, '*')));
                            bw.Write(String.Format("P.č:{0}\n", actind));
                            bw.Write(String.Format("Index:{0}\n", BConvert.BytesToSaveOptionMode(data.BlockIndex.Bytes, separator, EChduSaveOptionsMode.Hex)));
                            bw.Write(data.Data);
                            bw.Write(Environment.NewLine);

                            actind++;
                        }
                    }
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        while (actind < lastIndex)
                        {
                            CurrentBlockIndex = actind;
                            ChduBlockData data = ReadBlock(actind);
                            // In these modes both index and data use the chosen format; in Text
                            // mode the index is written as hex.
                            if (mode == EChduSaveOptionsMode.Binary || mode == EChduSaveOptionsMode.Decimal || mode == EChduSaveOptionsMode.Hex)
                            {
                                sw.Write(actind.ToString());
                                sw.Write(separator);

                                sw.Write(BConvert.BytesToSaveOptionMode(data.BlockIndex.Bytes, separator, mode));
                                sw.WriteLine(BConvert.BytesToSaveOptionMode(data.Data, separator, mode));

                            }
                            else if (mode == EChduSaveOptionsMode.Text)
                            {
                                sw.Write(actind.ToString());
                                sw.Write(separator);
                                sw.Write(BConvert.BytesToSaveOptionMode(data.BlockIndex.Bytes, separator, EChduSaveOptionsMode.Hex));
                                sw.WriteLine(BConvert.BytesToSaveOptionMode(data.Data, separator, mode));
                            }
                            else if (mode == EChduSaveOptionsMode.SepareText)
                            {
                                // Any other mode value writes nothing for the block but still
                                // advances.
                                sw.WriteLine("*".PadLeft(50, '*'));
                                sw.WriteLine(String.Format("P.č.:{0}; Typ správy:({1})-{2}; Časť správy:{3}; Hodnota:{4}", actind, (int)data.BlockIndex.MessageType, data.BlockIndex.MessageType.ToString(), (int)data.BlockIndex.MessagePart, data.BlockIndex.ID));
                                sw.WriteLine(String.Format("Dáta:{0}", BConvert.BytesToString(data.Data)));
                            }
                            actind++;
                        }
                    }
                }
            }
        }



        public void ExportMessages(String fileName, IChduFilter filter, Boolean formated)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    long lastIndex = GetUsedBlockCount();
                    UsedBlocks = lastIndex;
                    // Scans forward from the recorded start sequence; the flag below makes the
                    // damaged-message heading appear only once.
                    long actind = StoredInfo.StartChduID;
                    //prva fail chyba, aby sa nevyapisal viackrat
                    Boolean textBrokenMessageDone = false;
                    while (actind < lastIndex)
                    {
                        CurrentBlockIndex = actind;
                        try
                        {
                            ChduMessage mess = ReadMessage(actind);
                            
                            // The filter can end the export early; the using blocks still flush
                            // and close the file.
                            if (filter != null && filter.StopSearch(mess))
                                return;
                            if (filter == null || filter.IsFilterSuccess(mess))
                            {
                                sw.WriteLine("");
                                if (formated)
                                    sw.WriteLine("-".PadLeft(50, '-'));
                                // Header: start block, numeric message type, receipt number when
                                // positive, and stamp date.
                                sw.WriteLine(String.Format("#{0}.***({1})***DOC_ID={2}***DT={3:dd.MM.yyyy HH:mm:ss}", mess.StartBlockID, 
                                    (int)mess.StartBlockIndex.MessageType, mess.Stamp.ReceiptNumber > 0? mess.Stamp.ReceiptNumber.ToString() : String.Empty, mess.Stamp.Date));
                                // The request is written only when it is valid XML; other parts
                                // are written whenever they hold data.
                                if (mess.RequestData.Count > 0 && XmlSerializer.IsValidXml(mess.Request))
                                {
                                    sw.WriteLine("");
                                    if (formated)
                                        sw.WriteLine("Request:");
                                    sw.WriteLine(mess.Request);
                                }
                                if (mess.ResponseData.Count > 0)
                                {
                                    sw.WriteLine("");
                                    if (formated)
                                        sw.WriteLine("Response:");
                                    
                                    sw.WriteLine(mess.Response);
                                }

                                if (mess.PrintMessageData.Count > 0)
                                {
                                    sw.WriteLine("");
                                    if (formated)
                                        sw.WriteLine("Print:");
                                    sw.WriteLine(mess.PrintMessage);
                                }
                                if (mess.ServiceMessageData.Count > 0)
                                {
                                    sw.WriteLine("");
                                    if (formated)
                                        sw.WriteLine("Service:");
                                    sw.WriteLine(mess.ServiceMessage);
                                }
                                if (mess.StampData.Count > 0)
                                {
                                    sw.WriteLine("");
                                    if (formated)
                                        sw.WriteLine("Stamp:");
                                    sw.WriteLine(BConvert.BytesToString(mess.StampData));
                                }
                            }
                            if (mess.BlockCount > 0)
                                actind += mess.BlockCount;
                            else
                                actind++;
                        }
                        catch (PrireTiaException)
                        {
                            // With a filter, an unreadable message's raw block is dumped with an
                            // empty receipt and date and the scan moves on one block; without a
                            // filter it is just skipped.
                            if (filter != null)
                            {
                                ChduBlockData block = ReadBlock(actind);

                                if (!textBrokenMessageDone)
                                {
                                    if (formated)
                                        sw.WriteLine("Poškodená správa");
                                    textBrokenMessageDone = true;
                                }

                                sw.WriteLine(String.Format("#{0}.***({1})***DOC_ID=***DT=", actind, (int)block.BlockIndex.MessageType));
                                sw.WriteLine(BConvert.BytesToString(block.Data));
                                actind++;
                            }
                            else
                                actind++;
                        }
                    }
                }
            }
        }

        #endregion Export
        
    }
}
