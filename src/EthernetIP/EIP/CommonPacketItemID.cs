/*
 * Lists the ushort type codes that tag each item in a Common Packet Format item list.
 */
namespace EthernetIPTool.EthernetIP.EIP
{
	/// <summary>
	/// Common Packet Format item types
	/// </summary>
	internal enum CommonPacketItemID : ushort
	{
		NullAddrItem = 0x0000,
		ListIdentityResponseItem = 0x000C,
		ConnectionBasedAddrItem = 0x00A1,
		ConnectedDataItem = 0x00B1,
		UnConnectedDataItem = 0x00B2,
		ListServicesResponseItem = 0x0100,
		/// <summary>
		/// Address and data items share this single code space.
		/// </summary>
		SockAddrInfoO2TDataItem = 0x8000,
		SockAddrInfoT2ODataItem = 0x8001,
		SequencedAddrItem = 0x8002,
	}
}
