using System;

namespace PrireTia.CHDU
{
    /// <summary>
    /// State of the device as the driver last read or wrote it. Block positions are -1 while
    /// unknown, as in MessageStamp.
    /// </summary>
    internal class ChduInfo
    {
        public ChduInfo()
        {
            StartChduID = -1;
            AutentificationID = -1;
            IdentificationID = -1;
            LastFailBlock = -1;
        }

        public long StartChduID { get; set; }
        public long AutentificationID { get; set; }
        public long IdentificationID { get; set; }
        public long LastFailBlock { get; set; }
        public int FailCounts { get; set; }
        public DateTime OldestFailBlock { get; set; }
        public DateTime LastWriteDate { get; set; }
        public int LastOfflineNumber { get; set; }
        public int LastReceiptNumber { get; set; }
        public DateTime LastReceiptDate { get; set; }
    }
}
