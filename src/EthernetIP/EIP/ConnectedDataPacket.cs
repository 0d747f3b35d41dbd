/*
 * Wraps a connected message as a common packet with a sequenced address item and a connected data
 * item. Serialize packs ConnectionID and SequenceNb into the address item's data and puts Data in
 * the data item. Deserialize reads a common packet and unpacks the same fields from those two
 * items. The inner CommonPacket belongs to this object and is reused across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 3-6.2 Connected Messaging Encapsulation Protocol
    /// </summary>
    internal class ConnectedDataPacket : ISendItem, IResiveItem
    {
        public ConnectedDataPacket()
        {
            // The type IDs are set once here. Deserialize overwrites them with whatever the stream
            // carries without checking them, and a later Serialize writes those values.
            _commonPacket.AddressItem.TypeID = EIP.CommonPacketItemID.SequencedAddrItem;
            _commonPacket.DataItem.TypeID = EIP.CommonPacketItemID.ConnectedDataItem;
        }


        public UInt32 ConnectionID
        {
            get;
            set;
        }

        public UInt32 SequenceNb
        {
            get;
            set;
        }

        public byte[] Data
        {
            get { return _data; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("");
                }
                _data = value;
            }
        }

        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            List<byte> a = new List<byte>();
            // The connection ID comes first, then the sequence number, each four bytes from
            // BitConverter, giving eight bytes of address data.
            a.AddRange(BitConverter.GetBytes(this.ConnectionID));
            a.AddRange(BitConverter.GetBytes(this.SequenceNb));
            this._commonPacket.AddressItem.Data = a.ToArray();
            // Data has to be set before Serialize, because the field starts null and the item's
            // Data setter rejects null.
            this._commonPacket.DataItem.Data = this.Data;
            this._commonPacket.Serialize(serializationStream);
        }

        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            this._commonPacket.Deserialize(serializationStream);
            // The address item data must hold at least eight bytes, or ToUInt32 throws.
            this.ConnectionID = BitConverter.ToUInt32(this._commonPacket.AddressItem.Data, 0);
            this.SequenceNb = BitConverter.ToUInt32(this._commonPacket.AddressItem.Data, 4);
            this.Data = this._commonPacket.DataItem.Data;
        }

        private byte[] _data;
        private CommonPacket _commonPacket = new CommonPacket();
    }
}
