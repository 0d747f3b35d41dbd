/*
 * Carries the identity, version and network settings of a TORRELIO scan response as plain settable
 * properties on top of the base UDP response data. Nothing here parses or checks them.
 */
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
	public class TORRELIOScanResponseEventArgs : UdpResponseEventArgs
	{
		public string ProtocolVersion { get; set; }
		public string DeviceType { get; set; }
		public string ModuleVersion { get; set; }
		public string MacAddr { get; set; }
		public string SubnetMask { get; set; }
		public string Gateway { get; set; }
		public bool DHCPEnabled { get; set; }
		public bool PasswordEnabled { get; set; }
		public string HostName { get; set; }
		public string NameServer { get; set; }
		public string NameServer2 { get; set; }
	}
}
