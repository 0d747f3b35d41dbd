using System;
using System.IO;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// (public) class IdentityItem.
    /// </summary>
    public class IdentityItem : IResiveItem
    {
        /// <summary>
        /// (public) Gets item type code, constant value 0x000C.
        /// </summary>
        public UInt16 ItemTypeCode { get; private set; }

        /// <summary>
        /// (public) Gets Length of the Identity item data that follows.
        /// </summary>
        public UInt16 Length { get; private set; }

        /// <summary>
        /// (public) Gets the encapsulation protocol version supported.
        /// </summary>
        public UInt16 EncapsProtocolVersion { get; private set; }

        /// <summary>
        /// (public) Gets <see cref="SockAddrInfo"/> object.
        /// </summary>
        /// <remarks>
        /// EtherNet/IP requires that the socket address (sin_addr and
        /// sin_port only) value in the listing request must be supplied
        /// as-is to the next layer of communication.
        /// </remarks>
        public SockAddrInfo SocketAddress { get; private set; }

        /// <summary>
        /// (public) Gets Device vendor ID.
        /// </summary>
        public UInt16 VendorID { get; private set; }

        /// <summary>
        /// (public) Gets Device type which indicates the device general type.
        /// </summary>
        public UInt16 DeviceType { get; private set; }

        /// <summary>
        /// (pubilc) Gets Product Code which identifies a particular product with VendorID.
        /// </summary>
        public UInt16 ProductCode { get; private set; }

        /// <summary>
        /// (pubilc) Gets Device Revision stored as USINT, Revison Major and USINT, Revison Minor.
        /// </summary>
        public byte[] Revision { get; private set; }

        /// <summary>
        /// (public) Status Word, the definition of bits as follows:
        /// <br />
        /// Bit/s - Description
        /// <br />
        /// 0 - Owned, TRUE indicates that the device has an owner
        /// <br />
        /// 1 - Reserved, ODVA
        /// <br />
        /// 2 - Configured
        /// <br />
        /// 3 - Reserved, ODVA
        /// <br />
        /// 4-7 - Vendor Specific
        /// <br />
        /// 8 - Minor Recoverable Fault
        /// <br />
        /// 9 - Minor Unrecoverable Fault
        /// <br />
        /// 10 - Major Recoverable Fault
        /// <br />
        /// 11 - Major Unrecoverable Fault
        /// <br />
        /// 12-15 - Reserved, Set to 0
        /// </summary>
        public Int16 Status { get; private set; }

        /// <summary>
        /// (public) Gets Serial Number, unique 32-bit number associated with the device.
        /// </summary>
        public UInt32 SerialNumber { get; private set; }

        /// <summary>
        /// (public) Gets <see cref="string"/> ProductName.
        /// </summary>
        /// <remarks>
        /// Human readable ASCII text describing the product.
        /// </remarks>
        public string ProductName
        {
            get { return _productName.Content; }
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                _productName.Content = value;
            }
        }

        /// <summary>
        /// (public) Gets State indicates the current device state.
        /// </summary>
        public byte State { get; private set; }

        //Data Member

        // (internal) Cip Short string.
        private CIPShortString _productName = new CIPShortString() { Padded = false };

        /// <summary>
        /// (public) Construct an object of <see cref="IdentityItem"/>.
        /// </summary>
        public IdentityItem()
        {
            SocketAddress = new SockAddrInfo();
            Revision = new byte[2];
            ProductName = "";
        }

        #region IResiveItem Members

        /// <summary>
        /// Deserializes data from input <see cref="Stream"/>
        /// </summary>
        /// <param name="serializationStream">
        /// Input <see cref="Stream"/> for reading serialized data
        /// </param>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new System.ArgumentNullException("serializationStream");
            }
            // The minimum is 12 + 16 + 4 + 2 + 4 = 38 bytes, which counts the fixed fields but not
            // the product name text or the State byte.
            int minSize = (sizeof(UInt16) * 6) + SocketAddress.Size + sizeof(UInt32) + sizeof(UInt16) + sizeof(UInt32);
            if ((serializationStream.Length - serializationStream.Position) < minSize)
            {
                throw new IOException("insufficient bytes for IdentityItem");
            }
            byte[] uintConv = new byte[sizeof(UInt32)];
            // All the numeric fields are read through BitConverter in host little-endian order,
            // while the socket address inside is decoded big-endian by SockAddrInfo.
            serializationStream.Read(uintConv, 0, 2);
            ItemTypeCode = BitConverter.ToUInt16(uintConv, 0);
            serializationStream.Read(uintConv, 0, 2);
            Length = BitConverter.ToUInt16(uintConv, 0);
            // The declared Length is checked against the bytes remaining, but the fields that
            // follow are read in a fixed order and do not use Length to limit how far they read.
            if ((serializationStream.Length - serializationStream.Position) < Length)
            {
                throw new IOException("insufficient bytes for IdentityItem");
            }
            serializationStream.Read(uintConv, 0, 2);
            EncapsProtocolVersion = BitConverter.ToUInt16(uintConv, 0);
            // The socket address throws if its family is not AF_INET, which aborts the whole
            // identity record.
            SocketAddress.Deserialize(serializationStream);
            serializationStream.Read(uintConv, 0, 2);
            VendorID = BitConverter.ToUInt16(uintConv, 0);
            serializationStream.Read(uintConv, 0, 2);
            DeviceType = BitConverter.ToUInt16(uintConv, 0);
            serializationStream.Read(uintConv, 0, 2);
            ProductCode = BitConverter.ToUInt16(uintConv, 0);
            // Revision receives two bytes, major then minor, into the array created by the
            // constructor.
            serializationStream.Read(Revision, 0, Revision.Length);
            serializationStream.Read(uintConv, 0, 2);
            Status = BitConverter.ToInt16(uintConv, 0);
            serializationStream.Read(uintConv, 0, 4);
            SerialNumber = BitConverter.ToUInt32(uintConv, 0);
            // The product name is unpadded, so State is read from the byte that immediately
            // follows the name text.
            _productName.Deserialize(serializationStream);
            // ReadByte returns -1 at the end of the stream, which this cast turns into 0xFF
            // instead of reporting an error.
            State = (byte)serializationStream.ReadByte();
        }

        #endregion IResiveItem Members
    }
}
