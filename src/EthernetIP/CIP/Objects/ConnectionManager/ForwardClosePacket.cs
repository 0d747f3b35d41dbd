/*
 * Holds the fields of a connection close request and writes them to a stream in a fixed order: 12
 * header bytes followed by the path bytes. Multi-byte fields come from BitConverter and so use the
 * machine's byte order, which is little-endian on common hardware.
 */
using System;
using System.Text;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager
{
    class ForwardClosePacket : ISendItem
    {
        public byte PriorityTimeTick = 0x0A;
        public byte TimeoutTicks = 0x0A;
        public UInt16 ConnectionSerialNumber;
        public UInt16 OriginatorVendorId;
        public UInt32 OriginatorSerialNumber;
        public byte Connection_Path_Size;
        public byte Reserved;
        public byte[] Connection_Path=new byte[0];

        public ForwardClosePacket()
        {
           
        }

        public void Serialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null) throw new ArgumentNullException("serializationStream");

            serializationStream.WriteByte(PriorityTimeTick);
            serializationStream.WriteByte(TimeoutTicks);
            serializationStream.Write(BitConverter.GetBytes(ConnectionSerialNumber), 0, 2);
            serializationStream.Write(BitConverter.GetBytes(OriginatorVendorId), 0, 2);
            serializationStream.Write(BitConverter.GetBytes(OriginatorSerialNumber), 0, 4);
            serializationStream.WriteByte(Connection_Path_Size);
            serializationStream.WriteByte(Reserved);
            // Connection_Path_Size is written as set and is not derived from this array, so the
            // caller keeps the two consistent.
            serializationStream.Write(Connection_Path, 0, Connection_Path.Length);
        }


    }
}
