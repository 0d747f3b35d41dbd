/*
 * Frames the SendRRData command body: a 32-bit interface handle, a 16-bit timeout and then a
 * common packet format block, in that order both ways. The six fixed bytes go through
 * BitConverter, and the rest is delegated to CommonPacket. SendRRDataPacket sets up that
 * CommonPacket's address and data items.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.CmdSpecificData
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.7 SendRRData, 3-2.4 UCMM Message Framing
    /// </summary>
    internal class UCMMData : ISendItem, IResiveItem
    {
        public UCMMData()
        {
            // A packet is always present, because the setter below rejects null, so Serialize and
            // Deserialize call it without checks.
            this.CommonPacket = new CommonPacket();
        }


        public UInt32 InterfaceHandle
        {
            get;
            set;
        }

        public UInt16 Timeout
        {
            get;
            set;
        }

        private CommonPacket _commonPacket;
        public CommonPacket CommonPacket
        {
            get { return this._commonPacket; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                this._commonPacket = value;
            }
        }

        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            serializationStream.Write(BitConverter.GetBytes(this.InterfaceHandle), 0, sizeof(UInt32));
            serializationStream.Write(BitConverter.GetBytes(this.Timeout), 0, sizeof(UInt16));
            this.CommonPacket.Serialize(serializationStream);
        }


        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Checks only the six fixed bytes; CommonPacket.Deserialize does its own check before
            // reading its items.
            if (serializationStream.Length - serializationStream.Position < sizeof(UInt32) + sizeof(UInt16))  // UInt32-InterfaceHandle UInt16-Timeout
            {
                throw new IOException("insufficient bytes for UCMMData");
            }
            // Sized for the UInt32. The later two-byte read reuses the first two bytes, and
            // ToUInt16 reads only those.
            byte[] buff = new byte[sizeof(UInt32)];
            serializationStream.Read(buff, 0, sizeof(UInt32));
            this.InterfaceHandle = BitConverter.ToUInt32(buff, 0);
            serializationStream.Read(buff, 0, sizeof(UInt16));
            this.Timeout = BitConverter.ToUInt16(buff, 0);
            // Reads into the existing CommonPacket, so its AddressItem and DataItem objects are
            // overwritten in place.
            this.CommonPacket.Deserialize(serializationStream);
        }
    }
}
