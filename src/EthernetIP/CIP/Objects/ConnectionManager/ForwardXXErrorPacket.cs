/*
 * Parses an error reply from a stream, starting at its current position: a required 8-byte
 * identity block, then an optional pair of trailing bytes. The length checks need a seekable
 * stream.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager
{
    class ForwardXXErrorPacket : IResiveItem
    {
        public UInt16 ConnectionSerialNumber;
        public UInt16 OriginatorVendorID;
        public UInt32 OriginatorSerialNumber;
        public byte RemainingPathSize;
        public byte Reserved;

        public ForwardXXErrorPacket()
        {
        }

        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null) throw new System.ArgumentNullException("serializationStream");

            // 8 bytes are two 2-byte fields and one 4-byte field. The two trailing bytes are not
            // counted because they may be absent.
            int requiredLength =8;
            if (serializationStream.Length - serializationStream.Position < requiredLength)
                throw new System.IO.IOException("insufficient bytes for ForwardXXErrorPacket");

            byte[] TempBuf = new byte[4];
            // One 4-byte buffer serves all three reads, and the 2-byte values are decoded from its
            // first two bytes.
            serializationStream.Read(TempBuf, 0, 2);
            ConnectionSerialNumber = System.BitConverter.ToUInt16(TempBuf, 0);
            serializationStream.Read(TempBuf, 0, 2);
            OriginatorVendorID = System.BitConverter.ToUInt16(TempBuf, 0);
            serializationStream.Read(TempBuf, 0, 4);
            OriginatorSerialNumber = System.BitConverter.ToUInt32(TempBuf, 0);

            // some replies don't have remaining_path_size and reserved
            if(serializationStream.Length - serializationStream.Position >= 2)
            {
                RemainingPathSize = (byte)serializationStream.ReadByte();
                Reserved = (byte)serializationStream.ReadByte();
            }
        }
    }
}
