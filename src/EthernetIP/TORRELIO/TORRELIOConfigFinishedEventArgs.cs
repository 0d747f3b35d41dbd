/*
 * Event data holding a MacAddr string, which starts empty, and the UDP broadcast result.
 */
using System;
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
	class TORRELIOConfigFinishedEventArgs : EventArgs
	{
		public string MacAddr { get; set; }
		public UdpScanFinishedEventArgs UdpBroadcastResult { get; set; }

		public TORRELIOConfigFinishedEventArgs()
		{
			MacAddr = "";
		}
	}
}
