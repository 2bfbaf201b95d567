/*
 * Serializes and parses message bodies in one byte array. Writes append at _writerIndex and grow
 * the array as needed. Reads consume from _readerIndex and throw when fewer bytes are left than
 * asked for. A buffer can be built empty with a capacity and written to, or built from received
 * bytes and read; the string reader sits on top of ReadInt.
 */
using System;
using System.Text;

namespace Network.Msg
{
    /// <summary>
    /// Growable byte buffer for the message bodies, with separate read and write positions.
    /// Numbers are big-endian (network order), as the server writes them.
    /// </summary>
    public class ByteBuffer
    {
        private byte[] _data;
        private int _readerIndex;
        private int _writerIndex;

        public ByteBuffer(int capacity)
        {
            // At least one byte, so the doubling in ensureWritable can grow it.
            _data = new byte[Math.Max(capacity, 1)];
        }

        /// <summary>
        /// Wraps received bytes: all of them are readable.
        /// </summary>
        public ByteBuffer(byte[] data)
        {
            // Copies the array, so later changes to the caller's bytes don't reach the buffer;
            // null becomes an empty buffer.
            _data = data != null ? (byte[])data.Clone() : new byte[0];
            _writerIndex = _data.Length;
        }

        public int WriterIndex()
        {
            return _writerIndex;
        }

        public int ReadableBytes()
        {
            return _writerIndex - _readerIndex;
        }

        private void ensureWritable(int count)
        {
            if (_writerIndex + count <= _data.Length) return;
            // Doubles the size until the write fits, e.g. length 8 with 6 bytes written and 4
            // needed grows to 16.
            int size = _data.Length;
            while (size < _writerIndex + count) size *= 2;
            Array.Resize(ref _data, size);
        }

        private void ensureReadable(int count)
        {
            // Checked before the read position moves, so a failed read leaves the buffer
            // unchanged.
            if (ReadableBytes() < count)
                throw new IndexOutOfRangeException("readable " + ReadableBytes() + " < " + count);
        }

        public void WriteByte(byte value)
        {
            ensureWritable(1);
            _data[_writerIndex++] = value;
        }

        public void WriteBytes(byte[] value)
        {
            ensureWritable(value.Length);
            Buffer.BlockCopy(value, 0, _data, _writerIndex, value.Length);
            _writerIndex += value.Length;
        }

        public void WriteShort(short value)
        {
            ensureWritable(2);
            // High byte first: 0x1234 is written as 0x12 then 0x34.
            _data[_writerIndex++] = (byte)(value >> 8);
            _data[_writerIndex++] = (byte)value;
        }

        public void WriteInt(int value)
        {
            ensureWritable(4);
            for (int shift = 24; shift >= 0; shift -= 8)
                _data[_writerIndex++] = (byte)(value >> shift);
        }

        public void WriteLong(long value)
        {
            ensureWritable(8);
            for (int shift = 56; shift >= 0; shift -= 8)
                _data[_writerIndex++] = (byte)(value >> shift);
        }

        public byte ReadByte()
        {
            ensureReadable(1);
            return _data[_readerIndex++];
        }

        public short ReadShort()
        {
            ensureReadable(2);
            int value = (_data[_readerIndex] << 8) | _data[_readerIndex + 1];
            _readerIndex += 2;
            // Casting to short restores the sign: bytes 0xFF 0xFE read as -2.
            return (short)value;
        }

        public int ReadInt()
        {
            ensureReadable(4);
            int value = 0;
            // Each step shifts the result left 8 bits and ORs in the next byte, so bytes 00 00 01
            // 02 give 258.
            for (int i = 0; i < 4; i++)
                value = (value << 8) | _data[_readerIndex++];
            return value;
        }

        public long ReadLong()
        {
            ensureReadable(8);
            long value = 0;
            for (int i = 0; i < 8; i++)
                value = (value << 8) | _data[_readerIndex++];
            return value;
        }

        /// <summary>
        /// A string as Bean.writeString puts it: an int byte count, then the UTF-8 bytes.
        /// </summary>
        public string ReadUTF8()
        {
            int count = ReadInt();
            // A zero or negative count reads no further bytes; if the check below fails, the count
            // has already been consumed.
            if (count <= 0) return string.Empty;
            ensureReadable(count);
            string value = Encoding.UTF8.GetString(_data, _readerIndex, count);
            _readerIndex += count;
            return value;
        }
    }
}
