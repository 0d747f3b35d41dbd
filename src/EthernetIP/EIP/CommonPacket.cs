/*
 * Encodes the common packet format: a 16-bit item count, then an address item, a data item and any
 * additional items, each written as type, length and data. Serialize recounts the items from the
 * list before writing the count, so items added to the list directly are included. Deserialize
 * reads the count, decodes the first two items as address and data, and decodes the rest as
 * additional items. Size adds the two count bytes to each item's Size, which is the number of
 * bytes Serialize writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EthernetIPTool.EthernetIP.EIP
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-6.1 Common Packet Format
    /// </summary>
    internal class CommonPacket : ISendItem, IResiveItem
    {
        public CommonPacket()
        {
            // Both required items start as empty null-address items, so a new packet serializes as
            // a count of 2 plus two four-byte headers, 10 bytes in all.
            this.AddressItem = new CommonPacketItem();
            this.DataItem = new CommonPacketItem();
            this.AdditionalItems = new List<CommonPacketItem>();        
        }



        /// <summary>
        /// ItemCount is updated by the AdditionalItems setter, and by Serialize, so items added
        /// to the list in place are counted too.
        /// </summary>
        public UInt16 ItemCount
        {
            get { return this._itemCount; }
            private set { this._itemCount = value; }
        }

        public CommonPacketItem AddressItem
        {
            get { return this._addressItem; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("");
                }
                this._addressItem = value;
            }
        }

        public CommonPacketItem DataItem
        {
            get { return this._dataItem; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("");
                }
                this._dataItem = value;
            }
        }

        public List<CommonPacketItem> AdditionalItems
        {
            get { return this._additionalItems; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("");
                }
                this._additionalItems = value;
                // Example: a list of three items gives an ItemCount of 5.
                int itemCount = 2 + this._additionalItems.Count;  // 2 for AddressItem and DataItem
                if (itemCount > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Too much items");
                }
                this.ItemCount = (UInt16)itemCount;
            }
        }
        

        public int Size
        {
            get
            {
                int size = 0;              
                foreach (CommonPacketItem item in this.AdditionalItems)
                {
                    size += item.Size;
                }
                // Example: an empty address item, a data item with 6 bytes and no extras give 2 +
                // 4 + 10 = 16.
                return ItemCountSize + this.AddressItem.Size + this.DataItem.Size + size;
            }
        }


        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Recounted here because items can be added to the list returned by the getter without
            // going through the setter.
            this.ItemCount = (UInt16)(2 + this.AdditionalItems.Count);
            serializationStream.Write(BitConverter.GetBytes(this.ItemCount), 0, ItemCountSize);
            this.AddressItem.Serialize(serializationStream);
            this.DataItem.Serialize(serializationStream);
            foreach (CommonPacketItem item in this.AdditionalItems)
            {
                item.Serialize(serializationStream);
            }
        }


        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }

            // Clearing first keeps items from an earlier decode out of this one; the same list
            // object is reused.
            this.AdditionalItems.Clear();
            
            byte[] buff = new byte[ItemCountSize];
            // This checks the number of bytes actually read rather than comparing against the
            // stream length.
            if (serializationStream.Read(buff, 0, ItemCountSize) != ItemCountSize)
            {
                throw new IOException("insufficient bytes for CommonPacket");
            }
            this.ItemCount = BitConverter.ToUInt16(buff, 0); 
            // The address and data items are read before the count is used, so even a count below
            // 2 still reads two items.
            this.AddressItem.Deserialize(serializationStream);
            this.DataItem.Deserialize(serializationStream);
            // A count of 0 or 1 makes this negative, so the loop does not run; a count of 3 reads
            // one additional item.
            int itemCount = this.ItemCount - 2;  //exclude AddressItem and DataItem
            for (int i = 0; i < itemCount; ++i)
            {
                CommonPacketItem item = new CommonPacketItem();
                item.Deserialize(serializationStream);
                this.AdditionalItems.Add(item);
            }
        }
        

        private CommonPacketItem _addressItem;
        private CommonPacketItem _dataItem;
        private List<CommonPacketItem> _additionalItems;


        private static readonly int ItemCountSize = sizeof(UInt16);
        /// <summary>
        /// Matches the two fixed items, so ItemCount is correct before the setter or Serialize has
        /// run.
        /// </summary>
        private UInt16 _itemCount = 2;  //2 - initial number for AddressItem and DataItem
    }
}
