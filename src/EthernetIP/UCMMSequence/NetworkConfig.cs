using EthernetIPTool.EthernetIP.EIP.Objects.TCPIP;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	/// <summary>
	/// Values written to a device's TCP/IP interface by SetNetConfigSequ.
	/// </summary>
	class NetworkConfig
	{
		/// <summary>
		/// The address fields are only sent when this is StoredIfConfg.
		/// </summary>
		public TCPStartupConfig StartupConfiguration { get; set; }
		public bool DnsEnable { get; set; }

		public string HostName { get; set; }
		public string IpAddr { get; set; }
		public string NetMask { get; set; }
		public string GatewayIP { get; set; }

		public string NameServerIP { get; set; }
		public string NameServer2IP { get; set; }

		public string DomainName { get; set; }
	}
}
