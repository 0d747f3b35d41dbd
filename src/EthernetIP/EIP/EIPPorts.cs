namespace EthernetIPTool.EthernetIP.EIP
{
	/// <summary>
	/// Configures the standard port number of each Encapsulation protocol.
	/// </summary>
	internal enum EIPPorts
	{
		/// <summary>
		/// Explicit messages use the same port number over TCP and UDP, so both members share the
		/// value 44818.
		/// </summary>
		ExpMsgTCPPort = 44818,
		ExpMsgUDPPort = 44818,
		/// <summary>
		/// Port number for I/O Implicit Messages (I/O connection messages)
		/// </summary>
		ImpMsgUDPPort = 2222,
	}
}
