/*
 * Builds and parses CIP requests addressed to instance 1 of the TCP/IP Interface class, using the
 * UCMMObjectRequest base. Each public request method sets the service code, attribute and payload
 * on the shared base state, then calls Request() to serialize the packet. These values stay on the
 * instance, so a read's reply must go to GetTcpIpIfReply on the same object before another call
 * changes ServiceCode. Otherwise the reply service check in GetReply fails.
 */
using System;
using System.IO;
using System.Net;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.EIP.Objects.TCPIP;

namespace EthernetIPTool.EthernetIP
{
    internal class TcpIpIfRequest : UCMMObjectRequest
    {
        /// <summary>
        /// Class and instance are fixed here; only service, attribute and payload vary per call.
        /// </summary>
        public TcpIpIfRequest() : base()
        {
            ClassCode = CIPClassCode.TCPIPInterface;
            InstanceID = 0x0001;
        }

        public MemoryStream GetTcpIpIf()
        {
            ServiceCode = CIPServiceCode.GetAttributesAll;
            // Clears any attribute left by an earlier Set call, which would otherwise still be
            // placed in the request path.
            AttributeID = null;
            RequestData = new byte[0];
            return Request();
        }

        public MemoryStream SetTcpConfigCtrl(TCPConfigCtrlInfo configCtrl)
        {
            if (configCtrl == null) { throw new ArgumentNullException("configCtrl"); }
            ServiceCode = CIPServiceCode.SetAttributeSingle;
            AttributeID = (byte)TcpAttribute.ConfigControl;

            MemoryStream ms = new MemoryStream();
            // The caller's object writes its own encoding, and those bytes become the attribute
            // value sent.
            configCtrl.Serialize(ms);
            RequestData = ms.ToArray();
            return Request();
        }

        public MemoryStream SetIp(string ipAddr, string netMask, string gateway,
            string nameServer, string nameServer2, string domainName)
        {
            if (ipAddr == null) { throw new ArgumentNullException("ipAddr"); }
            if (netMask == null) { throw new ArgumentNullException("netMask"); }
            if (gateway == null) { throw new ArgumentNullException("gateway"); }
            if (nameServer == null) { throw new ArgumentNullException("nameServer"); }
            if (nameServer2 == null) { throw new ArgumentNullException("nameServer2"); }
            if (domainName == null) { throw new ArgumentNullException("domainName"); }

            // ServiceCode and AttributeID are assigned before the addresses are parsed, so a
            // FormatException from a malformed address leaves them changed while RequestData keeps
            // its previous payload.
            ServiceCode = CIPServiceCode.SetAttributeSingle;
            AttributeID = (byte)TcpAttribute.InterfaceConfig;

            IfConfigInfo ifConfig = new IfConfigInfo();
            ifConfig.IpAddress = (uint)ToIpAddress(ipAddr);
            ifConfig.NetworkMask = (uint)ToIpAddress(netMask);
            ifConfig.GatewayAddress = (uint)ToIpAddress(gateway);
            ifConfig.NameServer = (uint)ToIpAddress(nameServer);
            ifConfig.NameServer2 = (uint)ToIpAddress(nameServer2);
            ifConfig.DomainName = domainName;

            MemoryStream ms = new MemoryStream();
            ifConfig.Serialize(ms);
            RequestData = ms.ToArray();
            return Request();
        }

        public MemoryStream SetHostName(string hostName)
        {
            if (hostName == null) { throw new ArgumentNullException("hostName"); }
            ServiceCode = CIPServiceCode.SetAttributeSingle;
            AttributeID = (byte)TcpAttribute.HostName;

            MemoryStream ms = new MemoryStream();
            CIPString hostString = new CIPString()
            {
                Padded = true,
                Content = hostName
            };
            hostString.Serialize(ms);
            RequestData = ms.ToArray();
            return Request();
        }

        public TCPIPObject GetTcpIpIfReply(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            UCMMReplyPacket reply = null;
            // GetReply throws on any failed or mismatched reply, so deserialization only runs on a
            // reply that passed every check.
            GetReply(data, out reply);

            MemoryStream reply_ms = new MemoryStream(reply.MRResponse.ResponseData);
            TCPIPObject tcpip = new TCPIPObject();
            tcpip.Deserialize(reply_ms);
            return tcpip;
        }

        private int ToIpAddress(string ipAddr)
        {
            if (ipAddr == null) { throw new ArgumentNullException("ipAddr"); }
            return IPAddress.HostToNetworkOrder(
                BitConverter.ToInt32(IPAddress.Parse(ipAddr).GetAddressBytes(), 0));
        }
    }
}
