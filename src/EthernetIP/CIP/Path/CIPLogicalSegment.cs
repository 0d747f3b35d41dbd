/*
 * Encodes one CIP logical segment, holding a class, instance, connection point or attribute
 * address, as bytes; decoding is not supported. The constructors fix the logical type and address
 * format, which are packed together with the base segment type into the TypeFormat byte.
 * GetSegment then appends the address in either packed or padded layout.
 */
using System;
using System.Collections.Generic;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.CIP.Path
{
	internal class CIPLogicalSegment : CIPSegment
	{
		private ushort _address;


		public CIPLogicalType LogicalType { get; private set; }
		public CIPLogicalFormat LogicalFormat { get; private set; }

		public ushort Address
		{
			get
			{
				return _address;
			}
			set
			{
				// Only the 8-bit format is range-checked; any other format accepts every ushort.
				if (LogicalFormat == CIPLogicalFormat.Addr_8bit && value > 0xFF)
				{
					throw new ArgumentOutOfRangeException();
				}
				_address = value;
			}
		}

		public CIPLogicalSegment(CIPPathFormat pathFormat, CIPLogicalType logicalType, CIPLogicalFormat logicalFormat)
			: base(CIPSegmentType.LogicalSegment, pathFormat)
		{
			SetLogicalTypeFormat(logicalType, logicalFormat);
		}

		public CIPLogicalSegment(CIPPathFormat pathFormat)
			: base(CIPSegmentType.LogicalSegment, pathFormat)
		{
			SetLogicalTypeFormat(CIPLogicalType.ClassID, CIPLogicalFormat.Addr_8bit);
		}

		public override byte[] GetSegment()
		{
			var barray = new List<byte>();

			// Packed layout is TypeFormat, then the first byte of BitConverter.GetBytes (the low
			// byte on little-endian machines), plus the second byte for 16-bit, giving 2 or 3
			// bytes.
			if (PathFormat == CIPPathFormat.Packed)
			{
				// TypeFormat byte
				barray.Add(TypeFormat);
				// Address bytes
				barray.Add(global::System.BitConverter.GetBytes(Address)[0]);
				if (LogicalFormat == CIPLogicalFormat.Addr_16bit)
				{
					barray.Add(global::System.BitConverter.GetBytes(Address)[1]);
				}
			}
			else if (PathFormat == CIPPathFormat.Padded)
			{
				// In padded layout, any non-8-bit format gets a zero pad byte after TypeFormat, so
				// the segment is 4 bytes and stays 16-bit aligned.
				if (LogicalFormat == CIPLogicalFormat.Addr_8bit)
				{
					// TypeFormat byte
					barray.Add(TypeFormat);
					// Address bytes
					barray.Add(global::System.BitConverter.GetBytes(Address)[0]);
				}
				else
				{
					// TypeFormat byte
					barray.Add(TypeFormat);
					// Padding byte
					barray.Add(0x00);
					// Address bytes
					barray.AddRange(global::System.BitConverter.GetBytes(Address));
				}
			}
			else
			{
				throw new InvalidOperationException("PathFormat invalid");
			}

			return barray.ToArray();
		}

		public override void SetSegment(byte[] segments, int startIndex, out int offset)
		{
			throw new NotSupportedException();
		}

		private void SetLogicalTypeFormat(CIPLogicalType logicalType, CIPLogicalFormat logicalFormat)
		{
			LogicalType = logicalType;
			LogicalFormat = logicalFormat;

			BitArray bits = new BitArray(8);

			// The logical type fills bits 2-4 and the address format bits 0-1; SetSegmentFormat
			// writes these low five bits beside the segment type bits 5-7.
			bits.SetBits((byte)logicalType, 0, 2, 3);
			bits.SetBits((byte)logicalFormat, 0, 0, 2);

			SetSegmentFormat(bits.GetByte(0));
		}
	}
}
