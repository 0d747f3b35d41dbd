using System;

namespace EthernetIPTool.EthernetIP.Helper
{
	/// <summary>
	/// BitArray.
	/// </summary>
	public sealed class BitArray
	{
		private byte[] _byteArray;
		private int _numBits;

		/// <summary>
		/// Creates BitArray.
		/// </summary>
		/// <param name="numBits">Number of bits of the BitArray.</param>
		public BitArray(int numBits)
		{
			if (numBits < 0)
			{
				throw new ArgumentOutOfRangeException("numBits", numBits.ToString(), "numBits must by >= 0");
			}

			_numBits = numBits;
			// Rounds up to whole bytes, e.g. 10 bits need (10 + 7) / 8 = 2 bytes; 0 bits gives an
			// empty array.
			_byteArray = new byte[(_numBits + 7) / 8];
		}

		/// <summary>
		/// Creates BitArray.
		/// </summary>
		public BitArray(byte[] byteArray, int numBits)
		{
			if (byteArray == null)
			{
				throw new ArgumentNullException("byteArray");
			}

			if (numBits < 0)
			{
				throw new ArgumentOutOfRangeException("numBits", numBits.ToString(), "numBits must by >= 0");
			}

			// Have to do this backwards in case the numBits is "funny"
			ByteArray = byteArray;
			NumBits = numBits;
		}

		/// <summary>
		/// Gets the bit at a specific bit position or sets the bit at a specific bit position.
		/// </summary>
		public bool this[int bitPos]
		{
			get
			{
				if (bitPos < 0 || bitPos >= _numBits)
				{
					throw new ArgumentOutOfRangeException("bitPos");
				}

				// Bits are little-endian within each byte: bit 10 is byte 1, mask 1 << 2.
				return ((_byteArray[bitPos / 8] & (1 << (bitPos % 8))) != 0);
			}

			set
			{
				if (bitPos < 0 || bitPos >= _numBits)
				{
					throw new ArgumentOutOfRangeException("bitPos");
				}

				if (value)
				{
					_byteArray[bitPos / 8] = (byte)(_byteArray[bitPos / 8] | (1 << (bitPos % 8)));
				}
				else
				{
					_byteArray[bitPos / 8] = (byte)(_byteArray[bitPos / 8] & ~(1 << (bitPos % 8)));
				}
			}
		}

		/// <summary>
		/// Gets or sets the byte array.
		/// </summary>
		public byte[] ByteArray
		{
			get { return _byteArray; }
			set
			{
				_byteArray = value;
				// Replacing the array resets the bit count to its full capacity, discarding any
				// smaller NumBits set earlier.
				_numBits = _byteArray.Length * 8;
			}
		}

		/// <summary>
		/// Gets or sets the number of bits.
		/// </summary>
		public int NumBits
		{
			get { return _numBits; }
			set
			{
				// The count may shrink below the array's capacity but never grow past it.
				if (value > _byteArray.Length * 8 || value < 0)
				{
					throw new ArgumentOutOfRangeException("NumBits");
				}

				_numBits = value;
			}
		}

		/// <summary>
		/// Returns the byte at a specific byte position.
		/// </summary>
		/// <returns>The byte at the requested position.</returns>
		public byte GetByte(int bytePos)
		{
			if (bytePos < 0 || bytePos >= _byteArray.Length)
			{
				throw new ArgumentOutOfRangeException("bytePos");
			}

			return _byteArray[bytePos];
		}

		/// <summary>
		/// Sets the byte at a specific byte position.
		/// </summary>
		public void SetByte(int bytePos, byte value)
		{
			if (bytePos < 0 || bytePos >= _byteArray.Length)
			{
				throw new ArgumentOutOfRangeException("bytePos");
			}

			_byteArray[bytePos] = value;
		}

		/// <summary>
		/// Sets the bits at a specific bit position.
		/// </summary>
		public void SetBits(byte value, int srcBitPos, int dstBitPos, int bitCount)
		{
			// Accepts srcBitPos of 8, which passes only with bitCount 0.
			if (srcBitPos < 0 || srcBitPos > 8)
			{
				throw new ArgumentOutOfRangeException("srcBitPos");
			}

			if (dstBitPos < 0 || dstBitPos >= NumBits)
			{
				throw new ArgumentOutOfRangeException("dstBitPos");
			}

			// The source bits must fit in one byte and the target run must fit in NumBits, e.g.
			// srcBitPos 5 allows at most 3 bits.
			if (bitCount < 0 || srcBitPos + bitCount > 8 || dstBitPos + bitCount > NumBits)
			{
				throw new ArgumentOutOfRangeException("bitCount");
			}

			for (int i = 0; i < bitCount; i++)
			{
				// Copies bit srcBitPos + i of value to bit dstBitPos + i, one bit at a time.
				this[dstBitPos + i] = ((value & (1 << (srcBitPos + i))) != 0);
			}
		}

		/// <summary>
		/// Returns the bits at a specific bit position.
		/// </summary>
		public byte GetBits(int bitPos, int bitCount)
		{
			if (bitPos < 0 || bitPos >= NumBits)
			{
				throw new ArgumentOutOfRangeException("bitPos");
			}

			// Only the start is checked against NumBits; a run past the end throws from the
			// indexer.
			if (bitCount < 0 || bitCount > 8)
			{
				throw new ArgumentOutOfRangeException("bitCount");
			}

			byte ret = 0;

			for (int i = 0; i < bitCount; i++)
			{
				byte bitr = (byte)(this[bitPos + i] ? 1 : 0);
				// Bit bitPos lands in bit 0 of the result, so GetBits(3, 2) returns bits 3 and 4
				// as a value of 0 to 3.
				ret = (byte)(ret | (bitr << i));
			}

			return ret;
		}

		/// <summary>
		/// Resets every bit in BitArray.
		/// </summary>
		public void Clear()
		{
			// Clears every byte, including bits past NumBits, and leaves NumBits unchanged.
			Array.Clear(_byteArray, 0, _byteArray.Length);
		}

		/// <summary>
		/// Converts the BitArray to an boolean array.
		/// </summary>
		public bool[] ToArray()
		{
			bool[] ret = new bool[NumBits];

			for (int i = 0; i < NumBits; i++)
			{
				ret[i] = this[i];
			}

			return ret;
		}
	}
}
