/*
 * Sends or reads a Nop message. It copies its own SessionHandle and SenderContext properties into
 * the header before writing and back out after reading. The 32-bit SenderContext is converted to
 * and from the header's byte array through UCMMObjectRequest.GetSenderContext.
 */
using System;
using EthernetIPTool.EthernetIP.EIP;

namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.1.6 Nop 
    /// </summary>
    internal class NopPacket : EncapsulationPacket
    {
        public NopPacket()
        {
            this.Header.Command = EncapsulationCommand.Nop;
        }
        

        public UInt32 SessionHandle
        {
            get;
            set;
        }
        
        public UInt32 SenderContext
        {
            get;
            set;
        }
        

        public override void Serialize(System.IO.Stream serializationStream)
        {
            // Copied here rather than in the setters, so changes to the properties reach the
            // header only when Serialize runs.
            this.Header.SessionHandle = this.SessionHandle;
            this.Header.SenderContext = UCMMObjectRequest.GetSenderContext(this.SenderContext);
            base.Serialize(serializationStream);            
        }


        public override void Deserialize(System.IO.Stream serializationStream)
        {
            base.Deserialize(serializationStream);            
            // Refreshed only after the base has decoded the header, so a throw in the base leaves
            // both properties at their earlier values.
            this.SessionHandle = this.Header.SessionHandle;
            this.SenderContext = UCMMObjectRequest.GetSenderContext(this.Header.SenderContext);
        }
    }
}
