/*
 * Holds a raw CIP path; the setter requires a non-null, even-length array and keeps PathSize as
 * its length in 16-bit words, so 6 bytes give 3. The constructor starts with an empty path and
 * PathSize 0.
 */
using System;

namespace EthernetIPTool.EthernetIP.CIP.Path
{
	public class CIPPath
	{
		private byte[] _path;

		public ushort PathSize { get; protected set; }

		public virtual byte[] Path
		{
			get
			{
				return _path;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				if (value.Length % 2 != 0)
					throw new ArgumentException("Path not 16 bit aligned!");
				if ((value.Length / 2) > 0xFFFF)
					throw new ArgumentOutOfRangeException("Path too long!");
				_path = value;
				PathSize = (ushort)(_path.Length / 2);
			}
		}

		public CIPPath()
		{
			Path = new byte[0];
		}
	}
}
