namespace EthernetIPTool.EthernetIP.TORRELIO
{
    /// <summary>
    /// UDP ports used in the configuration/update procedures specified by TORRELIO
    /// </summary>
    internal enum TORRELIOScanPorts
    {
        /// <summary>
        /// Fixed UDP port the vendor configuration procedure sends to.
        /// </summary>
        UDPPort = 3250
	}
}
