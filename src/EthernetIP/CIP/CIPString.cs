using System;
using System.IO;
using System.Text;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// Represents a CIP STRING data type.
    /// </summary>
    /// <remarks>
    /// A <see cref="CIPString"/> type is a CIP arrays of single-byte, unsigned
    /// integers representing character data (usually interpreted as ASCII).
    /// </remarks>
    public class CIPString : ISendItem, IResiveItem
    {
        /// <summary>
        /// The Content setter keeps this field and Len consistent with each other.
        /// </summary>
        private string _content;

        /// <summary>
        /// Gets or Sets a value indicating whether cip string should
        /// be padded to maintain 16 bit alignment.
        /// </summary>
        /// <remarks>
        /// If the string has an odd number of characters, the encoded string 
        /// is padded with one byte to maintain 16-bit alignment of the next encoded object.
        /// The length indicator indicates the length of the string and does not include 
        /// the pad byte. The pad is only used in transmission; stored strings do not include
        /// the pad because it can be reconstructed from the length indicator.
        /// </remarks>
        public bool Padded { get; set; }

        /// <summary>
        /// Gets ushort Length of the string.
        /// </summary>
        public UInt16 Len { get; private set; }

        /// <summary>
        /// Gets or Sets the string content.
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // 0xFFFF is 65535, the largest value the two-byte length prefix can hold.
                if (value.Length > 0xFFFF)
                {
                    throw new ArgumentException("string too long");
                }
                _content = value;
                // The ASCII byte count, which can be less than the length for a character outside
                // the basic plane.
                Len = (UInt16)Encoding.ASCII.GetByteCount(_content);
            }
        }

        /// <summary>
        /// Construct an object of <see cref="CIPString"/>.
        /// </summary>
        public CIPString()
        {
            // Unlike CIPShortString, padding is on by default here, so an odd-length string takes
            // one more byte on the wire unless Padded is cleared.
            Padded = true;
            Content = "";
        }

        #region ISendItem Members

        /// <summary>
        /// Serializes an object of <see cref="CIPString"/>.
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
            // BitConverter uses the machine's byte order, which is little-endian on the platforms
            // .NET Framework runs on, so "ABC" is written as 03 00 41 42 43 followed by a 00 pad
            // byte.
            serializationStream.Write(BitConverter.GetBytes(Len), 0, sizeof(UInt16));
            serializationStream.Write(Encoding.ASCII.GetBytes(Content), 0, Len);
            if (Padded && (Len % 2 != 0))
            {
                serializationStream.WriteByte(0);
            }
        }

        #endregion ISendItem Members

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
                throw new ArgumentNullException("serializationStream");
            }
            byte[] bLength = new byte[sizeof(UInt16) + 2];
            // Only the two length bytes are read; the two extra buffer bytes are unused, and a
            // short read throws instead of leaving Len from stale data.
            if (serializationStream.Read(bLength, 0, bLength.Length - 2) != sizeof(UInt16))
            {
                throw new IOException("insufficient bytes for CIPString");
            }
            Len = BitConverter.ToUInt16(bLength, 0);

            byte[] bString = new byte[Len];
            if (serializationStream.Read(bString, 0, bString.Length) != bString.Length)
            {
                throw new IOException("insufficient bytes for CIPString");
            }
            Content = Encoding.ASCII.GetString(bString);
            // Sender and receiver must agree on Padded; otherwise the next field in the stream is
            // misaligned by one byte.
            if (Padded && (Len % 2 != 0))
            {
                serializationStream.ReadByte();
            }
        }

        #endregion IResiveItem Members
    }
}
