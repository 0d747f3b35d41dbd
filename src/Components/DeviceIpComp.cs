using EthernetIPTool.ViewModel;
using System;
using System.Collections.Generic;

namespace EthernetIPTool.Components
{
	public class DeviceIPComp : IComparer<DeviceDataItem>
    {
        public int Compare(DeviceDataItem item1, DeviceDataItem item2)
        {
			var tokens1 = item1.DeviceData.IpAddr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			var tokens2 = item2.DeviceData.IpAddr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			// Two short or two long addresses go on to the part by part compare, so an item equals itself.
			if (tokens1.Length < 4 && tokens2.Length >= 4)
			{
				return -1;
			}
			if (tokens1.Length > 4 && tokens2.Length <= 4)
			{
				return 1;
			}

			if (tokens2.Length < 4 && tokens1.Length >= 4)
			{
				return 1;
			}
			if (tokens2.Length > 4 && tokens1.Length <= 4)
			{
				return -1;
			}

			byte[] ip1 = GetIP(tokens1);
			byte[] ip2 = GetIP(tokens2);

			if (ip1[0] > ip2[0])
			{
				return 1;
			}
			if (ip1[0] < ip2[0])
			{
				return -1;
			}
			if (ip1[1] > ip2[1])
			{
				return 1;
			}
			if (ip1[1] < ip2[1])
			{
				return -1;
			}
			if (ip1[2] > ip2[2])
			{
				return 1;
			}
			if (ip1[2] < ip2[2])
			{
				return -1;
			}
			if (ip1[3] > ip2[3])
			{
				return 1;
			}
			if (ip1[3] < ip2[3])
			{
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Parses the first four parts as bytes. A missing part, a non-number or a value above 255
		/// makes it return four zero bytes, so that address sorts as 0.0.0.0. Any parts after the
		/// fourth are ignored.
		/// </summary>
		private byte[] GetIP(string[] ipTokens)
		{
			byte[] ip = new byte[4];
			try
			{
				for (int i = 0; i < 4; i++)
				{
					ip[i] = byte.Parse(ipTokens[i]);
				}
			}
			catch (Exception)
			{
				return new byte[4];
			}
			return ip;
		}
	}
}
