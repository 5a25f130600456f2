/*
 * Reverses the byte order of 16, 32 and 64-bit integers. The signed versions reinterpret their
 * bits as unsigned, swap them, and cast back, so the sign bit moves like any other bit.
 */
namespace Dordatra.Common.Binary
{
    /// <summary>
    /// 字节序转换 Reverses the byte order of a value.
    /// </summary>
    public static class Endian
    {
        public static short SwapInt16(short v)
        {
            return (short)SwapUInt16((ushort)v);
        }

        public static ushort SwapUInt16(ushort v)
        {
            return (ushort)((v >> 8) | (v << 8));
        }

        public static int SwapInt32(int v)
        {
            return (int)SwapUInt32((uint)v);
        }

        public static uint SwapUInt32(uint v)
        {
            // Each byte is shifted to its mirrored position and masked, e.g. 0x11223344 becomes
            // 0x44332211.
            return (v >> 24) | ((v >> 8) & 0xFF00) | ((v << 8) & 0xFF0000) | (v << 24);
        }

        public static long SwapInt64(long v)
        {
            return (long)SwapUInt64((ulong)v);
        }

        public static ulong SwapUInt64(ulong v)
        {
            // The swapped low half becomes the high half, and the swapped high half becomes the
            // low half.
            return ((ulong)SwapUInt32((uint)v) << 32) | SwapUInt32((uint)(v >> 32));
        }
    }
}
