/*
 * Byte codes choosing stored, BOOTP or DHCP interface configuration at startup.
 */
namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
	public enum TCPStartupConfig : byte
	{
		StoredIfConfg = 0x00,
		BootpIfConfig = 0x01,
		DhcpIfConfig = 0x02,
	}
}
