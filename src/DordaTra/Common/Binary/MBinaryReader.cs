/*
 * Reads binary data from a byte array or memory stream, with an option to read multi-byte numbers
 * in big-endian order. When isBigEnd is false, every numeric read goes straight to BinaryReader,
 * which reads little-endian. When it is true, integer reads take the base value and pass it
 * through the matching Endian swap helper. Float and double reads instead collect the raw bytes
 * one at a time and rebuild the value from them in reverse order. isBigEnd can be changed between
 * reads, so one stream can mix both orders, and ReadStringC reads zero-terminated UTF-8 strings.
 */
using System;

namespace Dordatra.Common.Binary
{
    /// <summary>
    /// 自定义二进制读取类，主要解决大端读取问题
    /// </summary>
    public class MBinaryReader : System.IO.BinaryReader
    {
        /// <summary>
        /// 是否是大端
        /// </summary>
        public bool isBigEnd { get; set; }

        /// <summary>
        /// The array is wrapped in a new MemoryStream that belongs to this reader and is closed
        /// with it; the byte order defaults to little-endian.
        /// </summary>
        public MBinaryReader(byte[] bytes, bool isBigEnd = false) : base(new System.IO.MemoryStream(bytes))
        {
            this.isBigEnd = isBigEnd;
        }

        public MBinaryReader(System.IO.MemoryStream ms, bool isBigEnd = false) : base(ms)
        {
            this.isBigEnd = isBigEnd;
        }

        /// <summary>
        /// 读取16位 int
        /// </summary>
        /// <returns></returns>
        public override short ReadInt16()
        {
            if(!isBigEnd)
                return base.ReadInt16();

            return Endian.SwapInt16(base.ReadInt16());
        }

        /// <summary>
        /// 读取无符号16位 int
        /// </summary>
        /// <returns></returns>
        public override UInt16 ReadUInt16()
        {
            if (!isBigEnd)
                return base.ReadUInt16();

            return Endian.SwapUInt16(base.ReadUInt16());
        }

        /// <summary>
        /// 读取32位int
        /// </summary>
        /// <returns></returns>
        public override Int32 ReadInt32()
        {
            if (!isBigEnd)
                return base.ReadInt32();

            return Endian.SwapInt32(base.ReadInt32());
        }

        /// <summary>
        /// 读取无符号32位int
        /// </summary>
        /// <returns></returns>
        public override UInt32 ReadUInt32()
        {
            if (!isBigEnd)
                return base.ReadUInt32();

            return Endian.SwapUInt32(base.ReadUInt32());
        }

        /// <summary>
        /// 读取 64位int
        /// </summary>
        /// <returns></returns>
        public override Int64 ReadInt64()
        {
            if (!isBigEnd)
                return base.ReadInt64();

            return Endian.SwapInt64(base.ReadInt64());
        }

        /// <summary>
        /// 读取无符号64位int
        /// </summary>
        /// <returns></returns>
        public override UInt64 ReadUInt64()
        {
            if (!isBigEnd)
                return base.ReadUInt64();

            return Endian.SwapUInt64(base.ReadUInt64());
        }

        /// <summary>
        /// 读取 float
        /// </summary>
        /// <returns></returns>
        public override float ReadSingle()
        {
            // Bytes are read in stream order and handed to BitConverter reversed: a stream holding
            // 3F 80 00 00 becomes the array {00, 00, 80, 3F}, which is 1.0f in little-endian
            // layout.
            if (isBigEnd)
            {
                var a = base.ReadByte();
                var b = base.ReadByte();
                var c = base.ReadByte();
                var d = base.ReadByte();
                return BitConverter.ToSingle(new byte[] { d, c, b, a }, 0);
            }

            return base.ReadSingle();
        }

        /// <summary>
        /// 读取double
        /// </summary>
        /// <returns></returns>
        public override double ReadDouble()
        {
            // This is the same reversal over eight bytes: byte a, which is most significant in
            // big-endian order, ends up last in the array.
            if (isBigEnd)
            {
                var a = base.ReadByte();
                var b = base.ReadByte();
                var c = base.ReadByte();
                var d = base.ReadByte();
                var e = base.ReadByte();
                var f = base.ReadByte();
                var g = base.ReadByte();
                var h = base.ReadByte();

                return BitConverter.ToDouble(new byte[] { h, g, f, e, d, c, b, a }, 0);
            }

            return base.ReadDouble();
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string in two passes. The first pass scans to the zero
        /// byte and counts the length including the terminator. The second rewinds, reads that many
        /// bytes in one block and decodes all but the last. For example, bytes 41 42 00 give length
        /// 3 and decode the first two, and a lone 00 gives an empty string. Afterwards the stream
        /// stands just past the terminator. If the end comes before any zero byte, ReadByte throws
        /// EndOfStreamException, and the rewind needs a seekable stream.
        /// </summary>
        public string ReadStringC()
        {
            var position = BaseStream.Position;

            int length = 1;
            var b = ReadByte();
            while(b != 0)
            {
                b = ReadByte();
                length++;
            }

            BaseStream.Position = position;

            var bytes = ReadBytes(length);


            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1);

        }

        public override void Close()
        {
            base.Close();
            Dispose(true);
        }
    }
}
