using System;
using System.IO;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// (public) Represents SOCKADDR_IN Structure.
    /// </summary>
    public class SockAddrInfo : ISendItem, IResiveItem
    {
        /// <summary>
        /// (public) Setup constant value to hold <see cref="AF_INET"/> address family since IPv6 not supported yet.
        /// </summary>
        public static readonly short AF_INET = 2;

        /// <summary>
        /// (public) Target address family, must always be set to AF_INET value.
        /// </summary>
        public short SinFamily { get; set; }

        /// <summary>
        /// (public) Transport layer Port number.
        /// </summary>
        public UInt16 SinPort { get; set; }

        /// <summary>
        /// (public) Target IP Address may set to 0 if null address specified.
        /// </summary>
        public UInt32 SinAddr { get; set; }

        /// <summary>
        /// (public) Gets a byte array to hold zero values to represent 8-byte unused padding field, unless specified.
        /// </summary>
        public byte[] SinZero { get { return _sinZero; } }

        /// <summary>
        /// (public) Gets an integer size of this object.
        /// </summary>
        public int Size { get { return 8 + SinZero.Length; } }

        // (internal) SinZero buffer byte array.
        private byte[] _sinZero = new byte[8];

        /// <summary>
        /// (public) Construct an object of <see cref="SockAddrInfo"/>
        /// </summary>
        public SockAddrInfo()
        { }

        #region ISendItem Members

        /// <summary>
        /// (public) provide the ability to seriailize object externaly.
        /// </summary>
        /// <param name="serializationStream">
        /// Output <see cref="Stream"/> for writing the serialized data.
        /// </param>
        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Every field of this structure is written in big-endian network byte order, unlike
            // the little-endian fields of the items that contain it.
            serializationStream.Write(BitConverter.GetBytes(ByteOrder.ReverseBytes(SinFamily)), 0, 2);
            serializationStream.Write(BitConverter.GetBytes(ByteOrder.ReverseBytes(SinPort)), 0, 2);
            serializationStream.Write(BitConverter.GetBytes(ByteOrder.ReverseBytes(SinAddr)), 0, 4);
            // The eight zero bytes bring the structure to the fixed 16 bytes given by Size.
            serializationStream.Write(SinZero, 0, SinZero.Length);
        }

        #endregion ISendItem Members

        #region IResiveItem Members

        /// <summary>
        /// (public) Provide the ability to deserialize an object externaly.
        /// </summary>
        /// <param name="serializationStream">
        /// Input <see cref="Stream"/> for reading serialized data
        /// </param>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
            {
                throw new ArgumentNullException("serializationStream");
            }
            // Size is always 16: 2 bytes of family, 2 of port, 4 of address and 8 of padding.
            if ((serializationStream.Length - serializationStream.Position) < Size)
            {
                throw new IOException("insufficient bytes for SockAddrInfo");
            }
            byte[] uintConv = new byte[sizeof(UInt64)];
            serializationStream.Read(uintConv, 0, 2);
            short sinFamiley = BitConverter.ToInt16(uintConv, 0);
            SinFamily = ByteOrder.ReverseBytes(sinFamiley);
            // Only IPv4 addresses are accepted; any other family value throws after two bytes have
            // already been consumed.
            if (SinFamily != AF_INET)
            {
                throw new InvalidOperationException("Invalid SinFamily");
            }
            serializationStream.Read(uintConv, 0, 2);
            ushort sinPort = BitConverter.ToUInt16(uintConv, 0);
            SinPort = ByteOrder.ReverseBytes(sinPort);
            serializationStream.Read(uintConv, 0, 4);
            uint sinAddr = BitConverter.ToUInt32(uintConv, 0);
            SinAddr = ByteOrder.ReverseBytes(sinAddr);
            // The padding bytes are read into a scratch buffer and dropped, so SinZero remains all
            // zeros whatever the sender transmitted.
            serializationStream.Read(uintConv, 0, SinZero.Length);
        }

        #endregion IResiveItem Members
    }
}
