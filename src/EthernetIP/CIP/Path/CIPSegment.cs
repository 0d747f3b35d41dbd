using System;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.CIP.Path
{
	/// <summary>
	/// Class container for CIP Segments
	/// </summary>
	/// <remarks>
	/// Segments consists of a format byte
	/// </remarks>
	internal abstract class CIPSegment
	{
		private byte[] _data;
		/// <summary>
		/// Holds the type format byte: bits 5-7 are the segment type, bits 0-4 the segment format.
		/// </summary>
		private BitArray _typeFormatArray = new BitArray(8);
		/// <summary>
		/// Get segment data
		/// </summary>
		public abstract byte[] GetSegment();
		/// <summary>
		/// Set segment data from byte array
		/// </summary>
		public abstract void SetSegment(byte[] segments, int startIndex, out int offset);
			
		/// <summary>
		/// Represents segment TypeFormat byte. 
		/// </summary>
		public byte TypeFormat
		{
			// Read from the bit array each time, so it reflects the latest type and format
			// settings.
			get { return _typeFormatArray.GetByte(0); }
		}

		/// <summary>
		/// Represents additional segment data. Length depends on segment type and segment format
		/// </summary>
		public byte[] Data
		{
			get
			{
				return _data;
			}
			protected set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}

				_data = value;
			}
		}

		/// <summary>
		/// Gets the path format
		/// </summary>
		public CIPPathFormat PathFormat { get; private set; }

		/// <summary>
		/// Gets the segment type
		/// </summary>
		public CIPSegmentType SegmentType { get; private set; }

		/// <summary>
		/// Creates a new instance of a CipSegment heir class.
		/// </summary>
		/// <param name="segmentType">Segment type</param>
		/// <param name="pathFormat">Path format</param>
		public CIPSegment(CIPSegmentType segmentType, CIPPathFormat pathFormat)
		{
			_data = new byte[0];
			SetSegmentType(segmentType);
			PathFormat = pathFormat;
		}

		/// <summary>
		/// Sets value of segment type bits in a segment type format byte
		/// </summary>
		/// <param name="segmentType">New segment type</param>
		protected void SetSegmentType(CIPSegmentType segmentType)
		{
			SegmentType = segmentType;
			byte segmentTypeValue = (byte)segmentType;
			// The 3 segment type bits are placed at bits 5-7 of the type format byte
			_typeFormatArray.SetBits(segmentTypeValue, 0, 5, 3);
		}

		/// <summary>
		/// Sets value of segment format bits in a segment type format byte
		/// </summary>
		/// <param name="segmentFormat">New segment format</param>
		protected void SetSegmentFormat(byte segmentFormat)
		{
			// Only bits 0-4 are written, so the segment type bits stay as set, whichever setter
			// runs first.
			_typeFormatArray.SetBits(segmentFormat, 0, 0, 5);
		}

		/// <summary>
		/// Returns segment type value from segment type format byte.
		/// </summary>
		/// <param name="typeFormatByte">Type format byte</param>
		/// <returns></returns>
		public static CIPSegmentType GetSegmentType(byte typeFormatByte)
		{
			// Only the top three bits matter; 0x20 yields 1, whatever the low five bits hold.
			byte segmentType = new BitArray(new byte[] { typeFormatByte }, 8).GetBits(5, 3);
			// Values with no CIPSegmentType member throw instead of being cast to an undefined
			// enum value.
			if (!Enum.IsDefined(typeof(CIPSegmentType), segmentType))
			{
				throw new NotSupportedException("CIPSegmentType not supported");
			}

			return (CIPSegmentType)segmentType;
		}
	}
}
