/*
 * Builds and parses RegisterSession messages whose body is a RegisterSessionData. Serialize
 * encodes Data into a memory stream first, sets the header length and command data from it, and
 * then writes header and body. Deserialize checks the command and, on a success status, decodes
 * the body into Data.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.6 RegisterSession
    /// </summary>
    public class RegisterSessionPacket : EncapsulationPacket
    {
        public RegisterSessionPacket() : base()
        {
            this.Header.Command = EncapsulationCommand.RegisterSession;
            this.Data = new CmdSpecificData.RegisterSessionData();
        }


        public RegisterSessionPacket(byte[] senderContext) : base()
        {
            this.Header.Command = EncapsulationCommand.RegisterSession;
            // Goes through the header setter, so the context is padded or cut to eight bytes.
            this.Header.SenderContext = senderContext;
            this.Data = new CmdSpecificData.RegisterSessionData();
        }


        public CmdSpecificData.RegisterSessionData Data
        {
            get;
            private set;
        }


        public override void Serialize(Stream serializationStream)
        {
            MemoryStream dataStream = new MemoryStream();
            this.Data.Serialize(dataStream);
            // With the default data this is 4, so the whole message is 28 bytes.
            this.Header.Length = (UInt16)dataStream.Length;
            this.CommandData = dataStream.ToArray();
            base.Serialize(serializationStream);
        }


        public override void Deserialize(Stream serializationStream)
        {
            base.Deserialize(serializationStream);
            if (this.Header.Command != EncapsulationCommand.RegisterSession)
            {
                throw new InvalidOperationException("Invaid Reply Command");
            }
            // On a failed status the body is not parsed, and Data keeps its earlier values.
            if (this.Header.Status != EncapsulationStatus.Success)
            {
                return;
            }
            MemoryStream dataStream = new MemoryStream(this.CommandData);
            this.Data.Deserialize(dataStream);
        }
    }
}
