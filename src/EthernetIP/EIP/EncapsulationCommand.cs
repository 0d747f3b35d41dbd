namespace EthernetIPTool.EthernetIP.EIP
{
	/// <summary>
	/// Encapsulation protocol commands.
	/// </summary>
	/// <remarks>
	///		The client/server model for the EIP connection or the master/slave model
	///		for the EIP implicit connection is maintained. On the shared EIP connection,
	///		the originator of the connection is the client and the target of the connection
	///		is the server. The specified Encapsulation protocol commands are used for both
	///		EIP connection types.
	/// </remarks>
	public enum EncapsulationCommand : ushort
	{
		/// <summary>
		/// Values are the 16-bit command codes sent in the encapsulation header and must match the
		/// protocol exactly.
		/// </summary>
		Nop = 0x0000,
		ListIdentity = 0x0063,
		RegisterSession = 0x0065,
		UnRegisterSession = 0x0066,
		SendRRData = 0x006F,
	}
}
