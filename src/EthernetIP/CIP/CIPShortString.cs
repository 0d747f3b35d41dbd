using System;
using System.IO;
using System.Text;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// Represents CIP SHORT_STRING data type.
    /// </summary>
    /// <remarks>
    /// A SHORT_STRING type is a CIP array of single-byte, unsigned
    /// integers representing character data (usually interpreted as ASCII).
    /// </remarks>
    public class CIPShortString : ISendItem, IResiveItem
    {
        /// <summary>
        /// This field is kept in step with Len by the Content setter, so Len is always the ASCII
        /// byte length of this string.
        /// </summary>
        private string _content;

        /// <summary>
        /// Gets or Sets a value indicating whether short string
        /// should be padded to maintain 16 bit alignment.
        /// </summary>
        /// <remarks>
        /// CIP short strings are not padded (because the total length
        /// of a string plus its length indicator does not exceed two bytes. 
        /// Short strings with odd length, however, are padded with one extra byte. 
        /// This process prevents an odd length from being encoded in the next short string.
        /// </remarks>
        public bool Padded { get; set; }
        /// <summary>
        /// The length field is one byte, so it can describe at most 255 characters, which is the
        /// limit the Content setter enforces.
        /// </summary>
        public byte Len { get; private set; }

        /// <summary>
        /// Gets or Sets a string value.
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
                // 0xFF is 255, the largest length a single-byte prefix can hold, so a longer
                // string is refused rather than having its length truncated on cast.
                if (value.Length > 0xFF)
                {
                    throw new ArgumentException("string too long");
                }
                _content = value;
                // Len counts the ASCII bytes that Serialize writes. Non-ASCII characters turn into
                // '?'; on .NET Framework a character outside the basic plane (two chars) gives a
                // single '?', so the count can be less than the length.
                Len = (Byte)Encoding.ASCII.GetByteCount(_content);
            }
        }

        /// <summary>
        /// construct an object of <see cref="CIPShortString"/>.
        /// </summary>
        public CIPShortString()
        {
            Padded = false;
            Content = "";
        }

        #region ISendItem Members

        /// <summary>
        /// Serializes an object of <see cref="CIPShortString"/>.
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
            // The wire format is one length byte followed by Len ASCII bytes, for example "AB"
            // becomes 02 41 42.
            serializationStream.WriteByte(Len);
            serializationStream.Write(Encoding.ASCII.GetBytes(Content), 0, Len);
            // The pad byte is written only for an odd length and is not counted in Len, for
            // example "ABC" with padding gives 03 41 42 43 00.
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
            byte[] bLength = new byte[sizeof(Byte) + 1];
            // Only one byte is read into the two-byte buffer; the extra element is never used.
            if (serializationStream.Read(bLength, 0, sizeof(Byte)) != sizeof(Byte))
            {
                throw new IOException("insufficient bytes for CIPShortString");
            }
            Len = bLength[0];

            byte[] bString = new byte[Len];
            // A single Read may return fewer bytes than requested from a network stream, and that
            // case is reported here as insufficient data.
            if (serializationStream.Read(bString, 0, bString.Length) != bString.Length)
            {
                throw new IOException("insufficient bytes for CIPShortString");
            }
            Content = Encoding.ASCII.GetString(bString);
            if (Padded && (Len % 2 != 0))
            {
                // The pad byte is skipped without being checked, and a missing byte at the end of
                // the stream is ignored because ReadByte returns -1 there.
                serializationStream.ReadByte();
            }
        }

        #endregion IResiveItem Members
    }
}
