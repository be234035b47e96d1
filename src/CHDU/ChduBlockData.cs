namespace PrireTia.CHDU
{
    /// <summary>
    /// One device block: its position, its index and its data.
    /// </summary>
    public class ChduBlockData
    {
        public ChduBlockData(long id, ChduBlockIndex blockIndex, byte[] data)
        {
            ID = id;
            BlockIndex = blockIndex;
            Data = data;
        }

        public long ID { get; private set; }
        public ChduBlockIndex BlockIndex { get; private set; }
        public byte[] Data { get; private set; }
    }
}
