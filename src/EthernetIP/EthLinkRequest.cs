using System;
using System.IO;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.EIP.Objects.Ethernet;

namespace EthernetIPTool.EthernetIP
{
    /// <summary>
    /// Requests on instance 1 of the Ethernet Link object.
    /// </summary>
    internal class EthLinkRequest : UCMMObjectRequest
    {
        public EthLinkRequest() : base()
        {
            ClassCode = CIPClassCode.EthernetLink;
            InstanceID = 0x0001;
        }

        public MemoryStream GetEthLink()
        {
            ServiceCode = CIPServiceCode.GetAttributesAll;
            AttributeID = null;
            return Request();
        }

        /// <summary>
        /// Validates the reply, then decodes the response data as the whole Ethernet Link object.
        /// </summary>
        public EthernetLinkObject GetEthLinkReply(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            UCMMReplyPacket reply = null;
            GetReply(data, out reply);

            EthernetLinkObject ethLink = new EthernetLinkObject();
            ethLink.Deserialize(new MemoryStream(reply.MRResponse.ResponseData));
            return ethLink;
        }
    }
}
