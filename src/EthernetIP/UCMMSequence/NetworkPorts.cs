using System.Collections.Generic;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	/// <summary>
	/// Network port number the node scan client binds before starting scan process.
	/// </summary>
	public enum NetworkPorts
	{
		/// <summary>
		/// Port used to receive TORRELIO style UDP scan responses
		/// </summary>
		TORRELIOScanRxPort = 4360,
		/// <summary>
		/// Port used for receiving EIP List Identity command responses
		/// </summary>
		ListIdScanRxPort = 55717,
	}
}
