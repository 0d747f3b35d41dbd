/*
 * Reads a SendRRData reply and decodes the bytes of its unconnected data item as a
 * CIP.MRResponsePacket. The base checks the command and item types first. Only a success status
 * leads to the response being parsed.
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
    internal class UCMMReplyPacket : SendRRDataPacket
    {
        public UCMMReplyPacket() : base()
        {
            this.MRResponse = new CIP.MRResponsePacket();
        }

        private CIP.MRResponsePacket _mrResponse;
        public CIP.MRResponsePacket MRResponse 
        {
            get { return this._mrResponse; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this._mrResponse = value;
            }
        }

        public override void Deserialize(Stream serializationStream)
        {
            base.Deserialize(serializationStream);
            // On this status the base also returned without parsing the body, so the data item
            // holds nothing new to decode.
            if (this.Header.Status != EncapsulationStatus.Success)
            {
                return;
            }
            // Parsed from a stream over the data item alone, so the response cannot read beyond
            // that item.
            MemoryStream dataStream = new MemoryStream(this.UCMMData.CommonPacket.DataItem.Data);
            this.MRResponse.Deserialize(dataStream);
        }
    }
}
