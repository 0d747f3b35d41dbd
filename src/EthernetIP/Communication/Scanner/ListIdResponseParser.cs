/*
 * Decodes a UDP ListIdentity reply into identity items and a dotted IPv4 address, and exposes the
 * result through Response for the scanner to raise as an event.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIP.Communication.Scanner
{
	internal class ListIdResponseParser: IUdpResponseParser
	{
		private ListIdResponseEventArgs _listIdResponse;
		
		public ListIdResponseParser()
		{
			this._listIdResponse = new ListIdResponseEventArgs()
			{
				IpAddr = "",
				IdItems = new EthernetIPTool.EthernetIP.CIP.IdentityItem[0]
			};
		}
		
		#region	IUdpResponseParser Member
		
		public bool Parse(byte[] response)
		{
			if (response == null)
				throw new ArgumentNullException("response");
			// A new arguments object on every call means Response never shows a previous reply's
			// data after a failed parse, and objects already handed to event handlers are not
			// changed.
			_listIdResponse = new ListIdResponseEventArgs()
			{
				IpAddr = "",
				IdItems = new EthernetIPTool.EthernetIP.CIP.IdentityItem[0]
			};
			EthernetIPTool.EthernetIP.EIP.SpecificPackets.ListIdentityReplyPacket packet = new EthernetIPTool.EthernetIP.EIP.SpecificPackets.ListIdentityReplyPacket();
			try
			{
				packet.Deserialize( new MemoryStream( response) );
				if( packet.Data.ListIdentityItems.Length == 0 )
					return false;
				// The reported address comes from the first item's socket address inside the
				// packet, not from the UDP sender.
				this._listIdResponse.IpAddr = GetIpAddress( packet.Data.ListIdentityItems[0].SocketAddress );
				this._listIdResponse.IdItems = packet.Data.ListIdentityItems;
				return true;
			}
			catch( IOException )
			{
				// A decoding failure that surfaces as IOException counts as no match and leaves
				// Response at the empty arguments created above.
				return false;
			}
		}

		public UdpResponseEventArgs Response
		{
			get{ return _listIdResponse; }
		}
		#endregion
		
		#region	Public Properties
		/// <summary>
		/// A Property to Set and Get the IP Address
		/// </summary>
		public string IpAddr
		{
			// Parse does not read this value.
			get;
			set;
		}
		#endregion
		
		#region	Private Methods
		/// <summary>
		/// Gets the IP Address from the Socket Address Info
		/// </summary>
		public static string GetIpAddress(EthernetIPTool.EthernetIP.CIP.SockAddrInfo sockAddrInfo)
		{
			// The helper's bytes are joined at indices 3, 2, 1, 0, so the byte at index 3 becomes
			// the first octet.
			EthernetIPTool.EthernetIP.Helper.BitArray ba = new EthernetIPTool.EthernetIP.Helper.BitArray(BitConverter.GetBytes(sockAddrInfo.SinAddr), 32);
			return ba.GetByte(3).ToString() + "." +
				ba.GetByte(2).ToString() + "." +
				ba.GetByte(1).ToString() + "." +
				ba.GetByte(0);
		}
		#endregion
	}
}
