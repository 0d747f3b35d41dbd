/*
 * Result code and parser contract that turns a UDP scan reply into event data.
 */
namespace EthernetIP.Communication.Scanner
{
	enum UdpScanResult
    {
        Success = 0,
        Error = 1,
    }

	interface IUdpResponseParser
	{
		bool Parse(byte[] response);
		UdpResponseEventArgs Response { get; }
		string IpAddr { get; set; }
	}
}
