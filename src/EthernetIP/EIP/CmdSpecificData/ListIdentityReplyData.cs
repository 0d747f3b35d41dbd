/*
 * Decodes the body of a ListIdentity reply: a 16-bit item count followed by that many identity
 * items, each read from the same stream by CIP.IdentityItem. Each item must carry the ListIdentity
 * response type code. ListIdentityReplyPacket passes in the command data of a successful reply.
 */
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.CmdSpecificData
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-4.3 ListIdentity 
    /// </summary>
    internal class ListIdentityReplyData : IResiveItem
    {
        public ListIdentityReplyData()
        {
            // Starts with an empty array, so callers can enumerate the items before any
            // Deserialize call.
            this.ListIdentityItems = new CIP.IdentityItem[0];
        }


        public UInt16 ItemCount
        {
            get;
            private set;
        }

        public CIP.IdentityItem[] ListIdentityItems
        {
            get;
            private set;
        }

        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Only the two count bytes are length-checked here; each item's own Deserialize has to
            // guard its bytes.
            if (serializationStream.Length - serializationStream.Position < sizeof(UInt16))  // UInt16-ItemCount
            {
                throw new IOException("insufficient bytes for ListIdentityReplyData");
            }
            byte[] buff = new byte[sizeof(UInt16)];
            serializationStream.Read(buff, 0, sizeof(UInt16));
            this.ItemCount = BitConverter.ToUInt16(buff, 0);
            // A count of zero yields an empty array, and no items are read.
            this.ListIdentityItems = new CIP.IdentityItem[this.ItemCount];
            for (int i = 0; i < this.ItemCount; ++i)
            {
                CIP.IdentityItem item = new CIP.IdentityItem();
                item.Deserialize(serializationStream);
                this.ListIdentityItems[i] = item;
                // The item is stored before its type is checked, so on a bad type the array keeps
                // the items read so far and later slots stay null.
                if (item.ItemTypeCode != (UInt16)CommonPacketItemID.ListIdentityResponseItem)
                {
                    throw new InvalidOperationException("Invalid ListIdentity Item");
                }
            }
        }
    }
}
