/*
 * Builds binary data in an in-memory buffer, writing multi-byte numbers in big-endian order when
 * isBigEnd is set and in BinaryWriter's little-endian order otherwise. It mirrors MBinaryReader:
 * integers pass through the same Endian swap helpers before the base write. Float and double
 * values have their BitConverter bytes reversed and written straight to OutStream. WriteStringC
 * produces the zero-terminated form that ReadStringC reads. ToArray copies out everything written
 * so far, and Clear empties the buffer so the writer can be reused.
 */
using System;

namespace Dordatra.Common.Binary
{
    /// <summary>
    /// 自定义二进制写入类，主要解决大端写入问题
    /// </summary>
    public class MBinaryWriter : System.IO.BinaryWriter
    {
        /// <summary>
        /// 是否是大端
        /// </summary>
        public bool isBigEnd { get; set; }

        /// <summary>
        /// The protected base constructor supplies no usable stream, so OutStream is replaced with
        /// a MemoryStream, which ToArray relies on when it casts it back.
        /// </summary>
        public MBinaryWriter(bool isBigEnd = false) : base()
        {
            OutStream = new System.IO.MemoryStream();
            this.isBigEnd = isBigEnd;
        }

        /// <summary>
        /// Truncating to zero also moves the stream position back to 0, so the next write starts a
        /// fresh buffer.
        /// </summary>
        public void Clear()
        {
            OutStream.SetLength(0);
        }

        public byte[] ToArray()
        {
            return (OutStream as System.IO.MemoryStream).ToArray();
        }

        /// <summary>
        /// 写入16位 int
        /// </summary>
        public override void Write(short value)
        {
            // The conditional yields a value of the same type, swapped or not, so the base
            // overload for that type still performs the actual write.
            base.Write(isBigEnd ? Endian.SwapInt16(value) : value);
        }

        /// <summary>
        /// 写入无符号16位 int
        /// </summary>
        public override void Write(UInt16 value)
        {
            base.Write(isBigEnd ? Endian.SwapUInt16(value) : value);
        }

        /// <summary>
        /// 写入32位int
        /// </summary>
        public override void Write(int value)
        {
            base.Write(isBigEnd ? Endian.SwapInt32(value) : value);
        }

        /// <summary>
        /// 写入无符号32位int
        /// </summary>
        public override void Write(UInt32 value)
        {
            base.Write(isBigEnd ? Endian.SwapUInt32(value) : value);
        }

        /// <summary>
        /// 写入 64位int
        /// </summary>
        public override void Write(Int64 value)
        {
            base.Write(isBigEnd ? Endian.SwapInt64(value) : value);
        }

        /// <summary>
        /// 写入无符号 64位int
        /// </summary>
        public override void Write(UInt64 value)
        {
            base.Write(isBigEnd ? Endian.SwapUInt64(value) : value);
        }

        /// <summary>
        /// 写入 float
        /// </summary>
        public override void Write(float value)
        {
            // Reverses the four BitConverter bytes and writes them directly to OutStream,
            // bypassing base.Write(float).
            if (isBigEnd)
            {
                var data = BitConverter.GetBytes(value);

                var a = data[0];
                var b = data[1];
                var c = data[2];
                var d = data[3];

                data[0] = d;
                data[1] = c;
                data[2] = b;
                data[3] = a;

                OutStream.Write(data, 0, 4);
                return;
            }

            base.Write(value);
        }

        /// <summary>
        /// 写入 double
        /// </summary>
        public override void Write(double value)
        {
            if (isBigEnd)
            {
                var data = BitConverter.GetBytes(value);

                var a = data[0];
                var b = data[1];
                var c = data[2];
                var d = data[3];
                var e = data[4];
                var f = data[5];
                var g = data[6];
                var h = data[7];

                data[0] = h;
                data[1] = g;
                data[2] = f;
                data[3] = e;
                data[4] = d;
                data[5] = c;
                data[6] = b;
                data[7] = a;

                OutStream.Write(data, 0, 8);
                return;
            }

            base.Write(value);
        }

        /// <summary>
        /// Writes the UTF-8 bytes with no length prefix, then a terminator; Write('\0') goes
        /// through the writer's UTF-8 encoding and produces a single zero byte. A string that
        /// itself contains '\0' would end early when read back by ReadStringC, and a null value
        /// throws in GetBytes.
        /// </summary>
        public void WriteStringC(string value)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(value);
            Write(data);
            Write('\0');
        }

        public override void Close()
        {
            base.Close();
            OutStream.Close();
            Dispose(true);
            OutStream.Dispose();
        }
    }
}
