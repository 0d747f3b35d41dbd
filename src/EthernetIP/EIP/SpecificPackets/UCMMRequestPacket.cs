/*
 * Sends a CIP.MRRequestPacket as an unconnected SendRRData request for a given session and sender
 * context. Serialize first encodes MRRequest into the data item, then lets the base encode
 * UCMMData, set the header length and write the packet. The data item has to hold the request
 * bytes before the base measures the body.
 */
using System;
using System.IO;
using EthernetIPTool.EthernetIP.EIP.CmdSpecificData;

namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.7 SendRRData, 3-2.4 UCMM Message Framing
    /// </summary>
    internal class UCMMRequestPacket : SendRRDataPacket
    {
        public UCMMRequestPacket(UInt32 sessionHandle, byte[] senderContext) : base(sessionHandle, senderContext) 
        {
            this.MRRequest = new CIP.MRRequestPacket();
        }

        private CIP.MRRequestPacket _mrRequest;
        public CIP.MRRequestPacket MRRequest
        {
            get { return this._mrRequest; }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this._mrRequest = value;
            }
        }

        public override void Serialize(Stream serializationStream)
        {
            MemoryStream dataStream = new MemoryStream();
            this.MRRequest.Serialize(dataStream);
            // Setting Data updates the item's Length, which the base then counts into
            // Header.Length.
            this.UCMMData.CommonPacket.DataItem.Data = dataStream.ToArray();
            base.Serialize(serializationStream);
        }
    }
}
