namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// Indicate the state of the Ethernet Link.
    /// </summary>
    public enum EthIfState : byte
	{
		/// <summary>
		/// Values mirror the byte read from the device, so they must not be renumbered.
		/// </summary>
		Unknown = 0,
		Enabled = 1,
		Disabled = 2,
		Testing = 3,
    }
}
