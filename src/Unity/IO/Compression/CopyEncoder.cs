using System;

namespace Unity.IO.Compression {
    internal class CopyEncoder {
        /// <summary>
        /// One header byte (after flushing bits) plus four bytes for LEN and NLEN.
        /// </summary>
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;
        
        public CopyEncoder() {
          // do nothing
        }

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal) {
            int len = 0;
            if (input != null) {
                // len is minimum of avaliable output bytes, available input bytes, and uint16 max
                len = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
                // LEN is 16 bits. The cap keeps the stored length within one deflate stored block.
                if (len > MaxUncompressedBlockSize - PaddingSize) {
                    len = MaxUncompressedBlockSize - PaddingSize;  // 65531 bytes, max that'll fit in uncompressed block.
                }
            }

            // Output block header
            if (isFinal) {
                // The final-block flag is the low bit, with the stored block type above it.
                output.WriteBits(BlockType.TypeLength + 1, ((uint)BlockType.Uncompressed << 1) + 1);
            } else {
                output.WriteBits(BlockType.TypeLength + 1, ((uint)BlockType.Uncompressed << 1));
            }

            // Flush bits so that buffer is byte-aligned
            output.FlushBits();

            // Output length
            WriteLenNLen((ushort)len, output);

            // Block is byte aligned, output rest
            if (input != null && len > 0) {
                output.WriteBytes(input.Buffer, input.StartIndex, len);
                input.ConsumeBytes(len);
            }
        }

        /// <summary>
        /// Deflate stored blocks carry the length followed by its one's complement as a check. With
        /// a null input, len is 0 and the block is empty.
        /// </summary>
        private void WriteLenNLen(ushort len, OutputBuffer output) {
            // Output length
            output.WriteUInt16(len);

            // Output complement of the length
            ushort complement = (ushort)~len;
            output.WriteUInt16(complement);
        }
    }
}
