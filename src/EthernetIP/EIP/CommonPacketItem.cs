/*
 * Represents one common packet format item: a 16-bit type ID, a 16-bit length and that many data
 * bytes. The Data setter keeps Length equal to the array size. Length changes only through Data or
 * Deserialize, and Size is the four header bytes plus Length.
 */
using System;

namespace EthernetIPTool.EthernetIP.EIP
{
    /// <summary>
    /// For more info see Volume 2: EtherNet/IP Adaption of CIP, 
    /// 2-6.1 Common Packet Format
    /// </summary>
    internal class CommonPacketItem : ISendItem, IResiveItem
    {
        public CommonPacketItem()
        {
            // The default item is a null address item with no data, which encodes as four bytes
            // with a zero length.
            this.TypeID = CommonPacketItemID.NullAddrItem;
            this.Length = 0;
            this.Data = new byte[0];
        }


        public CommonPacketItemID TypeID
        {
            get;
            set;
        }

        public UInt16 Length
        {
            get;
            private set;
        }

        public byte[] Data
        {
            get { return this._data; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("");
                }
                // Arrays over 65535 bytes are refused because Length is written as a UInt16.
                if (value != null && value.Length > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Data too much bytes");
                }
                this._data = value;
                if (value != null)
                {
                    this.Length = (UInt16)value.Length;
                }
                else
                {
                    this.Length = 0;
                }
            }
        }

        public int Size
        {
            // Example: five data bytes give a Size of 2 + 2 + 5 = 9.
            get { return TypeIDSize + LengthSize + this.Length; }
        }



        public void Serialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            serializationStream.Write(BitConverter.GetBytes((UInt16)this.TypeID), 0, TypeIDSize);
            // Length and Data.Length agree here, because only the Data setter and Deserialize
            // assign Length.
            serializationStream.Write(BitConverter.GetBytes(this.Length), 0, LengthSize);
            if (this.Data != null)
            {
                serializationStream.Write(this.Data, 0, this.Data.Length);
            }
        }


        public void Deserialize(System.IO.Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Stream.Length and Position throw NotSupportedException on streams that cannot seek,
            // so this reader needs a seekable stream such as a MemoryStream.
            if (serializationStream.Length - serializationStream.Position < TypeIDSize + LengthSize)
            {
                throw new System.IO.IOException("insufficient bytes for CommonPacketItem");
            }
            // Data is reset first, so if the body check below throws, Data is empty while TypeID
            // and Length hold the header just read.
            this.Data = new byte[0];
            byte[] buff = new byte[sizeof(UInt16)];
            serializationStream.Read(buff, 0, TypeIDSize);
            this.TypeID = (CommonPacketItemID)BitConverter.ToUInt16(buff, 0);
            serializationStream.Read(buff, 0, LengthSize);
            this.Length = BitConverter.ToUInt16(buff, 0);
            // This second check covers the body, whose size is known only after the header is
            // read.
            if (serializationStream.Length - serializationStream.Position < this.Length)
            {
                throw new System.IO.IOException("insufficient bytes for CommonPacketItem");
            }
            // Assigning Data derives Length again from the array, giving the same value as the
            // header.
            this.Data = new byte[this.Length];
            serializationStream.Read(this.Data, 0, this.Data.Length);        
        }
        

        private static readonly int TypeIDSize = sizeof(UInt16);
        private static readonly int LengthSize = sizeof(UInt16);

        private byte[] _data;
    }
}
