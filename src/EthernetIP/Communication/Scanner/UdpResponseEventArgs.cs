using System;
using EthernetIP;
namespace EthernetIP.Communication.Scanner
{
	/// <summary>
	/// A Universal Class to Hold the Event Args for Response
	/// </summary>
	public class UdpResponseEventArgs: EventArgs
	{
		/// <summary>
		/// A Property to Set and Get the IP Address
		/// </summary>
		public string IpAddr
		{
			// Dotted address of the replying device, filled in by the response parser.
			get;
			set;
		}
	}
}
