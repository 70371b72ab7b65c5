namespace Unity.IO.Compression {
    /// <summary>
    /// A window on the bytes still to be compressed: Count bytes of Buffer from StartIndex.
    /// </summary>
    internal class DeflateInput {
        public byte[] Buffer { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }

        public void ConsumeBytes(int n) {
            StartIndex += n;
            Count -= n;
        }
    }
}
