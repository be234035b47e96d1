namespace PrireTia.CHDU
{
    /// <summary>
    /// The blocks that one write put on the device: the position of the first and their count.
    /// </summary>
    public class ResultWriteBlock
    {
        public ResultWriteBlock()
        {
            StartBlockID = -1;
        }

        public long StartBlockID { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Adds a later part to the result; the first part written gives the start position.
        /// </summary>
        public static void Join(ref ResultWriteBlock result, ResultWriteBlock part)
        {
            if (result.Count == 0)
                result.StartBlockID = part.StartBlockID;
            result.Count += part.Count;
        }
    }
}
