/*
 * UDP response data extended with MacAddr, a configuration result and text for unknown errors.
 * Unset fields read as Success or an empty string.
 */
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
	class TORRELIOConfigResponseEventArgs : UdpResponseEventArgs
	{
		public string MacAddr { get; set; }

		public TORRELIOConfigResult ConfigResult { get; set; }
		public string ErrUnknown { get; set; }

		public TORRELIOConfigResponseEventArgs()
		{
			ConfigResult = TORRELIOConfigResult.Success;
			MacAddr = "";
			ErrUnknown = "";
		}
	}
}
