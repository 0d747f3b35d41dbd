/*
 * Parses a ListIdentity reply. The base reads the header and command data, the command must be
 * ListIdentity, and on a success status the body is decoded into Data.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.SpecificPackets
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.3 ListIdentity 
    /// </summary>
    internal class ListIdentityReplyPacket : EncapsulationPacket
    {
        public ListIdentityReplyPacket()
        {
            this.Data = new CmdSpecificData.ListIdentityReplyData();
        }


        public CmdSpecificData.ListIdentityReplyData Data
        {
            get;
            private set;
        }

        public override void Deserialize(Stream serializationStream)
        {
            base.Deserialize(serializationStream);
            if (this.Header.Command != EncapsulationCommand.ListIdentity)
            {
                throw new InvalidOperationException("Invaid Reply Command");
            }
            if (this.Header.Status != EncapsulationStatus.Success)
            {
                // On any other status Data is left as it was, which is empty for a new packet.
                return;
            }
            // The command data is parsed from its own stream, so the item reads cannot run past
            // this body.
            MemoryStream dataStream = new MemoryStream(this.CommandData);
            this.Data.Deserialize(dataStream);
        }
    }
}
