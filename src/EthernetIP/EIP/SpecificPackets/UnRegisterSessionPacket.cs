/*
 * Builds and parses UnRegisterSession messages, which carry only a header. The constructors set
 * the command and, optionally, the session handle and sender context. Deserialize reads the header
 * and any body through the base, then requires the UnRegisterSession command.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.8 UnRegisterSession
    /// </summary>
    internal class UnRegisterSessionPacket : EncapsulationPacket
    {
        public UnRegisterSessionPacket()
            : base()
        {
            this.Header.Command = EncapsulationCommand.UnRegisterSession;
        }

        public UnRegisterSessionPacket(UInt32 sessionHandle)
            : base()
        {
            this.Header.Command = EncapsulationCommand.UnRegisterSession;
            this.Header.SessionHandle = sessionHandle;
        }

        public UnRegisterSessionPacket(UInt32 sessionHandle, byte[] senderContext)
            : base()
        {
            this.Header.Command = EncapsulationCommand.UnRegisterSession;
            this.Header.SessionHandle = sessionHandle;
            // Goes through the header setter, which pads or cuts the context to eight bytes.
            this.Header.SenderContext = senderContext;
        }

        public override void Serialize(Stream serializationStream)
        {
            base.Serialize(serializationStream);
        }

        public override void Deserialize(Stream serializationStream)
        {
            base.Deserialize(serializationStream);
            // Status is not checked here; the caller can read it from Header.
            if (this.Header.Command != EncapsulationCommand.UnRegisterSession)
            {
                throw new InvalidOperationException("Invaid Reply Command");
            }
        }
    }
}
