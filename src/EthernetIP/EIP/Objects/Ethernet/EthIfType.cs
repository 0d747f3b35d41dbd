namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
	/// <summary>
	/// Indicate the type of the Ethernet Link Interface. 
	/// </summary>
	public enum EthIfType : byte
	{
		/// <summary>
		/// Values mirror the byte read from the device, so renumbering breaks decoding.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// With the internal interface type, no packet will be sent.
		/// </summary>
		Internal = 1,
		TwistedPair = 2,
		OpticalFiber = 3,
	}
}
