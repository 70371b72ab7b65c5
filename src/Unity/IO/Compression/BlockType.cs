namespace Unity.IO.Compression {
    /// <summary>
    /// Deflate block types as written in the two type bits of a block header. Constants rather
    /// than an enum, so TypeLength + 1 stays an int.
    /// </summary>
    internal static class BlockType {
        public const int Uncompressed = 0;
        public const int Static = 1;
        public const int Dynamic = 2;
        public const int TypeLength = 2;
    }
}
