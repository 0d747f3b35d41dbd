using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// (internal) class MRRequestPacket.
    /// </summary>
    internal class MRRequestPacket : ISendItem
    {
        /// <summary>
        /// The setter keeps this array at an even length of at most 510 bytes, so its size in words
        /// fits in the one-byte RequestPathSize.
        /// </summary>
        private byte[] _requestPath;
        private byte[] _requestData;

        /// <summary>
        /// (internal) Gets or Sets CIP <see cref="CIPServiceCode"/>.
        /// </summary>
        public CIPServiceCode Service { get; set; }

        /// <summary>
        /// (internal) Gets Size of RequestPath in unit of 16-bit words.
        /// </summary>
        public byte RequestPathSize { get; private set; }

        /// <summary>
        /// (internal) Gets or Sets the path to, for example, an Assembly Object's attribute.
        /// </summary>
        public byte[] RequestPath
        {
            get
            {
                return _requestPath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // The path size goes on the wire in 16-bit words, so an odd byte count could not
                // be represented.
                if (value.Length % 2 != 0)
                {
                    throw new ArgumentException("RequestPath not 16 bit aligned!");
                }
                else if ((value.Length / 2) > 0xFF)
                {
                    // 0xFF words is 510 bytes; a longer path would not fit the one-byte size
                    // field.
                    throw new ArgumentOutOfRangeException("RequestPath too long!");
                }

                _requestPath = value;
                // For example, a 6-byte path gives a RequestPathSize of 3.
                RequestPathSize = (byte)(_requestPath.Length / 2);
            }
        }

        /// <summary>
        /// (internal) Gets or Sets The RequestData.
        /// </summary>
        public byte[] RequestData
        {
            get
            {
                return _requestData;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                _requestData = value;
            }
        }

        /// <summary>
        /// (internal) Construct an object of <see cref="MRRequestPacket"/>.
        /// </summary>
        public MRRequestPacket()
        {
            // Empty arrays mean a packet that is never configured serializes as just the service
            // byte and a zero path size.
            RequestPath = new byte[0];
            RequestData = new byte[0];
        }

        #region ISendItem Members

        /// <summary>
        /// (internal) Serializes an object of type <see cref="MRRequestPacket"/>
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

            // The layout is: service, path size in words, the path, then the data with no length
            // field, so the receiver finds the end of the data from the enclosing frame.
            serializationStream.WriteByte((byte)Service);
            serializationStream.WriteByte(RequestPathSize);
            serializationStream.Write(RequestPath, 0, RequestPath.Length);
            serializationStream.Write(RequestData, 0, RequestData.Length);
        }

        #endregion ISendItem Members
    }
}
