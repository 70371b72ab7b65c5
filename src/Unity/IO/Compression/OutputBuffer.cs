using System;

namespace Unity.IO.Compression {
    /// <summary>
    /// Collects the deflate output in a byte array. Bits are packed least significant first, as
    /// deflate stores them.
    /// </summary>
    internal class OutputBuffer {
        private byte[] byteBuffer;
        private int pos;
        private uint bitBuf;
        private int bitCount;

        /// <summary>
        /// Starts writing at the beginning of output.
        /// </summary>
        public void UpdateBuffer(byte[] output) {
            byteBuffer = output;
            pos = 0;
        }

        public int BytesWritten {
            get { return pos; }
        }

        public int FreeBytes {
            get { return byteBuffer.Length - pos; }
        }

        /// <summary>
        /// Bytes the pending bits take when flushed, plus one for the bits still to come.
        /// </summary>
        public int BitsInBuffer {
            get { return (bitCount / 8) + 1; }
        }

        public void WriteUInt16(ushort value) {
            byteBuffer[pos++] = (byte)value;
            byteBuffer[pos++] = (byte)(value >> 8);
        }

        public void WriteBits(int n, uint bits) {
            bitBuf |= bits << bitCount;
            bitCount += n;
            if (bitCount >= 16) {
                byteBuffer[pos++] = (byte)bitBuf;
                byteBuffer[pos++] = (byte)(bitBuf >> 8);
                bitCount -= 16;
                bitBuf >>= 16;
            }
        }

        /// <summary>
        /// Writes the pending bits, padding the last byte with zero bits.
        /// </summary>
        public void FlushBits() {
            while (bitCount >= 8) {
                byteBuffer[pos++] = (byte)bitBuf;
                bitCount -= 8;
                bitBuf >>= 8;
            }
            if (bitCount > 0) {
                byteBuffer[pos++] = (byte)bitBuf;
                bitBuf = 0;
                bitCount = 0;
            }
        }

        /// <summary>
        /// Copies bytes as they are; the output must be byte aligned (FlushBits first).
        /// </summary>
        public void WriteBytes(byte[] byteArray, int offset, int count) {
            Array.Copy(byteArray, offset, byteBuffer, pos, count);
            pos += count;
        }
    }
}
