/*
 * Reverses the byte order of 16-, 32- and 64-bit integers by masking out each byte and shifting it
 * to the mirrored position. For example, 0x1234 becomes 0x3412 and 0x11223344 becomes 0x44332211.
 */
namespace EthernetIPTool.EthernetIP.Helper
{
	public static class ByteOrder
	{
		public static ushort ReverseBytes(ushort value)
		{
			return (ushort)(((value & 0xFF) << 8) | (((value & 0xFF00) >> 8)));
		}

		public static uint ReverseBytes(uint value)
		{
			return (((value & 0x000000FF) << 24) |
				((value & 0x0000FF00) << 8) |
				((value & 0x00FF0000) >> 8) |
				((value & 0xFF000000) >> 24));
		}

		public static ulong ReverseBytes(ulong value)
		{
			return (((value & 0x00000000000000FFL) << 56) |
				((value & 0x000000000000FF00L) << 40) |
				((value & 0x0000000000FF0000L) << 24) |
				((value & 0x00000000FF000000L) << 8) |
				((value & 0x000000FF00000000L) >> 8) |
				((value & 0x0000FF0000000000L) >> 24) |
				((value & 0x00FF000000000000L) >> 40) |
				((value & 0xFF00000000000000L) >> 56));
		}

		public static short ReverseBytes(short value)
		{
			// The short is widened with sign extension, but the masks keep only bits 0 to 15. For
			// example, -2 (0xFFFE) gives 0xFEFF, which is -257.
			return (short)(((value & 0xFFL) << 8) | ((value & 0xFF00L) >> 8));
		}
	}
}
