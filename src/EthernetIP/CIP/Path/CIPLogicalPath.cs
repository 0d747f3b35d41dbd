/*
 * Builds a CIP logical path as bytes: a class segment always comes first, then instance, first
 * connection point, second connection point and attribute segments, each only when its property
 * has a value. Every part is a padded CIPLogicalSegment, and all of them share one address format.
 * Reading Path rebuilds the bytes from the current property values and stores them through the
 * base setter, which also updates PathSize.
 */
using System;
using EthernetIPTool.EthernetIP.Helper;
using System.Collections.Generic;

namespace EthernetIPTool.EthernetIP.CIP.Path
{
	internal class CIPLogicalPath : CIPPath
	{
		private CIPLogicalSegment _classSegment;
		private CIPLogicalSegment _instanceSegment;
		private CIPLogicalSegment _connectionPointSegment1;
		private CIPLogicalSegment _connectionPointSegment2;
		private CIPLogicalSegment _attributeSegment;

		private CIPLogicalFormat _logicalFormat;

		public ushort Class { get; set; }
		public ushort? Instance { get; set; }
		public ushort? ConnectionPoint1 { get; set; }
		public ushort? ConnectionPoint2 { get; set; }
		public ushort? Attribute { get; set; }

		public CIPLogicalFormat LogicalFormat
		{
			get
			{
				return _logicalFormat;
			}
			set
			{
				_logicalFormat = value;
				// All five segments are recreated so their TypeFormat bytes follow the new format;
				// the addresses they held are dropped, but CreatePath assigns them again on every
				// read.
				_classSegment = new CIPLogicalSegment(CIPPathFormat.Padded, CIPLogicalType.ClassID, _logicalFormat);
				_instanceSegment = new CIPLogicalSegment(CIPPathFormat.Padded, CIPLogicalType.InstanceID, _logicalFormat);
				_connectionPointSegment1 = new CIPLogicalSegment(CIPPathFormat.Padded, CIPLogicalType.ConnectionPoint, _logicalFormat);
				_connectionPointSegment2 = new CIPLogicalSegment(CIPPathFormat.Padded, CIPLogicalType.ConnectionPoint, _logicalFormat);
				_attributeSegment = new CIPLogicalSegment(CIPPathFormat.Padded, CIPLogicalType.AttributeID, _logicalFormat);
			}
		}

		public CIPLogicalPath()
		{
			// Creates the segments before any Path read, since CreatePath would otherwise
			// dereference null fields. With 8-bit format, an address above 0xFF throws
			// ArgumentOutOfRangeException when the path is built.
			LogicalFormat = CIPLogicalFormat.Addr_8bit;
		}

		public override byte[] Path
		{
			get
			{
				// Each read replaces any array assigned through the setter. Padded segments are 2
				// bytes (8-bit) or 4 bytes (other formats), so the result always passes the base
				// even-length check; for example, Class 0x06 with Instance 1 in 8-bit format gives
				// 4 bytes and PathSize 2.
				base.Path = CreatePath();
				return base.Path;
			}
			set
			{
				base.Path = value;
			}
		}

		private byte[] CreatePath()
		{
			_classSegment.Address = Class;
			if (Instance.HasValue)
			{
				_instanceSegment.Address = Instance.Value;
			}
			if (ConnectionPoint1.HasValue)
			{
				_connectionPointSegment1.Address = ConnectionPoint1.Value;
			}
			if (ConnectionPoint2.HasValue)
			{
				_connectionPointSegment2.Address = ConnectionPoint2.Value;
			}
			if (Attribute.HasValue)
			{
				_attributeSegment.Address = Attribute.Value;
			}

			List<byte> bytes = new List<byte>();
			bytes.AddRange(_classSegment.GetSegment());
			if (Instance.HasValue)
			{
				bytes.AddRange(_instanceSegment.GetSegment());
			}
			if (ConnectionPoint1.HasValue)
			{
				bytes.AddRange(_connectionPointSegment1.GetSegment());
			}
			if (ConnectionPoint2.HasValue)
			{
				bytes.AddRange(_connectionPointSegment2.GetSegment());
			}
			if (Attribute.HasValue)
			{
				bytes.AddRange(_attributeSegment.GetSegment());
			}
			return bytes.ToArray();
		}
	}
}
