/*
 * Holds the fields of a connection open request, with defaults for the tick bytes, the originator
 * identity and a per-instance random serial number. It writes them to a stream as 36 fixed bytes
 * followed by the path bytes. Multi-byte values come from BitConverter in the machine's byte
 * order.
 */
using System;
using System.Text;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager
{
    class ForwardOpenPacket   : ISendItem
    {
        public byte PriorityTimeTick = 0x0A;
        public byte TimeoutTicks = 0x0A;
        public UInt32 O2T_ConnectionId;
        public UInt32 T2O_ConnectionId;
        /// <summary>
        /// Random.Next(65535) yields 0 to 65534, so 65535 is never chosen. Each instance creates
        /// its own Random.
        /// </summary>
        public UInt16 ConnectionSerialNumber = (UInt16)new Random().Next(65535);
        public UInt16 OriginatorVendorId = 0xFADA;
        public UInt32 OriginatorSerialNumber = 0x8BADF00D;
        public byte ConnectionTimeoutMultiplier=0;
        /// <summary>
        /// Written with its own length, so replacing this array changes the packet size. It holds
        /// three zero bytes by default.
        /// </summary>
        public byte[] Reserved = new byte[3];
        public UInt32 O2T_RPI;
        public UInt16 O2T_ConnectionParameters;
        public UInt32 T2O_RPI;
        public UInt16 T2O_ConnectionParameters;
        public byte TransportTrigger;
        public byte Connection_Path_Size;
        public byte[] Connection_Path = new byte[0];

        public ForwardOpenPacket()
        {
 
        }


        public void Serialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null) throw new System.ArgumentNullException("serializationStream");

            serializationStream.WriteByte(PriorityTimeTick);
            serializationStream.WriteByte(TimeoutTicks);
            serializationStream.Write(System.BitConverter.GetBytes(O2T_ConnectionId), 0, 4);
            serializationStream.Write(System.BitConverter.GetBytes(T2O_ConnectionId), 0, 4);
            serializationStream.Write(System.BitConverter.GetBytes(ConnectionSerialNumber), 0, 2);
            serializationStream.Write(System.BitConverter.GetBytes(OriginatorVendorId), 0, 2);
            serializationStream.Write(System.BitConverter.GetBytes(OriginatorSerialNumber), 0, 4);
            serializationStream.WriteByte(ConnectionTimeoutMultiplier);
            serializationStream.Write(Reserved, 0, Reserved.Length);
            serializationStream.Write(System.BitConverter.GetBytes(O2T_RPI), 0, 4);
            serializationStream.Write(System.BitConverter.GetBytes(O2T_ConnectionParameters), 0, 2);
            serializationStream.Write(System.BitConverter.GetBytes(T2O_RPI), 0, 4);
            serializationStream.Write(System.BitConverter.GetBytes(T2O_ConnectionParameters), 0, 2);
            serializationStream.WriteByte(TransportTrigger);
            // Connection_Path_Size is sent as set and is not computed from Connection_Path, so the
            // two must be kept consistent by whoever fills the packet.
            serializationStream.WriteByte(Connection_Path_Size);
            serializationStream.Write(Connection_Path,0,Connection_Path.Length);
        }
    }
}
