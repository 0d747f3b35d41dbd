/*
 * Carries unconnected request and reply messages whose command data is a UCMMData body. This class
 * sets that body up with interface handle 0, timeout 0, a null address item and an unconnected
 * data item. Serialize encodes UCMMData, sets Header.Length and CommandData from the result, and
 * writes the packet. Deserialize checks the command and, on a success status, parses the body and
 * requires the same two item types. Subclasses put the actual message bytes in the data item.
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
    internal class SendRRDataPacket : EncapsulationPacket
    {
        public SendRRDataPacket() : base()
        {
            this.Header.Command = EncapsulationCommand.SendRRData;
            this.UCMMData = new CmdSpecificData.UCMMData();
        }


        public SendRRDataPacket(UInt32 sessionHandle) : base()
        {
            this.Header.Command = EncapsulationCommand.SendRRData;
            this.Header.SessionHandle = sessionHandle;
            this.UCMMData = new CmdSpecificData.UCMMData();
        }


        public SendRRDataPacket(UInt32 sessionHandle, byte[] senderContext)
            : base()
        {
            this.Header.Command = EncapsulationCommand.SendRRData;
            this.Header.SessionHandle = sessionHandle;
            this.Header.SenderContext = senderContext;
            this.UCMMData = new CmdSpecificData.UCMMData();
        }


        private UCMMData _ucmmData;
        public UCMMData UCMMData
        {
            get { return this._ucmmData; }
            protected set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this._ucmmData = value;
                // Every assignment applies the defaults again, so a UCMMData passed in has its
                // handle, timeout and item types overwritten.
                this.InitUCMMData();
            }
        }
        

        public override void Serialize(Stream serializationStream)
        {
            MemoryStream dataStream = new MemoryStream();
            this.UCMMData.Serialize(dataStream);
            // Example: a data item with 10 bytes gives 6 + 2 + 4 + 14 = 26 bytes of command data.
            this.Header.Length = (UInt16)dataStream.Length;
            this.CommandData = dataStream.ToArray();
            base.Serialize(serializationStream);
        }

        public override void Deserialize(Stream serializationStream)
        {
            base.Deserialize(serializationStream);
            if (this.Header.Command != EncapsulationCommand.SendRRData)
            {
                throw new InvalidOperationException("Invaid Reply Command");
            }
            if (this.Header.Status != EncapsulationStatus.Success)
            {
                return;
            }
            // Parsed into the existing UCMMData, whose items are overwritten in place.
            MemoryStream dataStream = new MemoryStream(this.CommandData);
            this.UCMMData.Deserialize(dataStream);
            // The types are checked after parsing, so when this throws the object already holds
            // the decoded values.
            if ((CommonPacketItemID)this.UCMMData.CommonPacket.AddressItem.TypeID != CommonPacketItemID.NullAddrItem)
            {
                throw new InvalidOperationException("Invalid AddressItem Type");
            }
            if (this.UCMMData.CommonPacket.DataItem.TypeID!= CommonPacketItemID.UnConnectedDataItem)
            {
                throw new InvalidOperationException("Invalid DataItem Type");
            }         
        }

        /// <summary>
        /// Runs from the UCMMData setter, which the constructors here call, so an override runs
        /// before a derived constructor's body.
        /// </summary>
        protected virtual void InitUCMMData()
        {
            this.UCMMData.InterfaceHandle = 0;
            this.UCMMData.Timeout = 0;
            this.UCMMData.CommonPacket.AddressItem.TypeID = CommonPacketItemID.NullAddrItem;
            // An empty array gives the address item a length of 0.
            this.UCMMData.CommonPacket.AddressItem.Data = new byte[0];
            // The data item's data is left as it is, which is empty for a new packet.
            this.UCMMData.CommonPacket.DataItem.TypeID = CommonPacketItemID.UnConnectedDataItem;
        }
    }
}
