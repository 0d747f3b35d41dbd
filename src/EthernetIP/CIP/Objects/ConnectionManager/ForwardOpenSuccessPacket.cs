/*
 * Parses a successful open reply from a stream, starting at its current position: connection IDs,
 * serial numbers and two UInt32 values, then a size byte, a reserved byte and a variable
 * application reply. The length checks use Stream.Length and Position, so the stream must support
 * seeking.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager
{
    class ForwardOpenSuccessPacket  : IResiveItem
    {

        public UInt32 O2T_ConnectionID;
        public UInt32 T2O_ConnectionID;
        public UInt16 ConnectionSerialNumber;
        public UInt16 OriginatorVendorID;
        public UInt32 OriginatorSerialNumber;
        public UInt32 O2T_API;
        public UInt32 T2O_API;
        public byte AppReplySize;
        public byte Reserved;
        public byte[] AppReply;


        public ForwardOpenSuccessPacket()
        {
            this.AppReply= new byte[0];

        }

       

        public void Deserialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null) throw new System.ArgumentNullException("serializationStream");

            // 26 bytes are five 4-byte fields (20), two 2-byte fields (4) and the size and
            // reserved bytes (2). Passing this check means every fixed-field read below has data.
            int requiredLength = 4*5 + 2 * 2 + 2;
            if (serializationStream.Length - serializationStream.Position < requiredLength)
                throw new System.IO.IOException("insufficient bytes for ForwardOpenSuccessPacket");

            byte[] Temp4 = new byte[4];
            // The scratch buffers are reused. Each value is decoded with BitConverter in machine
            // byte order before the next read overwrites the buffer.
            serializationStream.Read(Temp4, 0, 4);
            this.O2T_ConnectionID = System.BitConverter.ToUInt32(Temp4, 0);
            serializationStream.Read(Temp4, 0, 4);
            this.T2O_ConnectionID = System.BitConverter.ToUInt32(Temp4, 0);
            byte[] Temp2 = new byte[2];
            serializationStream.Read(Temp2, 0, 2);
            this.ConnectionSerialNumber = System.BitConverter.ToUInt16(Temp2, 0);
            serializationStream.Read(Temp2, 0, 2);
            this.OriginatorVendorID = System.BitConverter.ToUInt16(Temp2, 0);
            serializationStream.Read(Temp4, 0, 4);
            this.OriginatorSerialNumber = System.BitConverter.ToUInt32(Temp4, 0);
            serializationStream.Read(Temp4, 0, 4);
            this.O2T_API = System.BitConverter.ToUInt32(Temp4, 0);
            serializationStream.Read(Temp4, 0, 4);
            this.T2O_API = System.BitConverter.ToUInt32(Temp4, 0);
            // ReadByte cannot reach the end here because the 26-byte check covered these two
            // bytes.
            AppReplySize= (byte)serializationStream.ReadByte();
            Reserved = (byte)serializationStream.ReadByte();

            // AppReplySize counts 16-bit words. AppReply is allocated before the remaining-length
            // check, so on that exception it holds zero bytes. Example: AppReplySize 3 needs 32
            // bytes from the start position.
            AppReply = new byte[AppReplySize * 2];
            if (serializationStream.Length - serializationStream.Position < AppReply.Length)
                throw new System.IO.IOException("insufficient bytes for ForwardOpenSuccessPacket, AppReply data.");
            // After the check, AppReply receives exactly AppReplySize * 2 bytes. A size of zero
            // words leaves it empty.
            serializationStream.Read(AppReply,0,AppReply.Length);
        }
    }
}
