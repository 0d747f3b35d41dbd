/*
 * Holds the four-byte body of a RegisterSession message: a 16-bit protocol version, then a 16-bit
 * options flags word, in that order both ways and in BitConverter's host byte order.
 * RegisterSessionPacket serializes it into the command data before sending and parses it back from
 * a successful reply.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.CmdSpecificData
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.6 RegisterSession
    /// </summary>
    public class RegisterSessionData : IResiveItem, ISendItem
    {
        public RegisterSessionData()
        {
            // These defaults give a body of version 1 with no options, so a fresh instance can be
            // sent unchanged.
            this.ProtocolVersion = 1;
            this.OptionsFlags = 0;
        }


        public UInt16 ProtocolVersion
        {
            get;
            set;
        }

        public UInt16 OptionsFlags
        {
            get;
            set;
        }


        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Both fields need four bytes together; if fewer remain, it throws and leaves both
            // properties untouched.
            if (serializationStream.Length - serializationStream.Position < sizeof(UInt32))  // UInt16-ProtocolVersion UInt16-OptionsFlags
            {
                throw new IOException("insufficient bytes for RegisterSessionData");
            }
            // One two-byte buffer is reused for both fields, since each read overwrites it fully.
            byte[] buff = new byte[sizeof(UInt16)];
            serializationStream.Read(buff, 0, sizeof(UInt16));
            this.ProtocolVersion = BitConverter.ToUInt16(buff, 0);
            serializationStream.Read(buff, 0, sizeof(UInt16));
            this.OptionsFlags = BitConverter.ToUInt16(buff, 0);
        }


        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            serializationStream.Write(BitConverter.GetBytes(this.ProtocolVersion), 0, sizeof(UInt16));
            serializationStream.Write(BitConverter.GetBytes(this.OptionsFlags), 0, sizeof(UInt16));
        }
    }
}
