using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.CIP
{
    /// <summary>
    /// (internal) class MRResponsePacket.
    /// </summary>
    internal class MRResponsePacket : IResiveItem
    {
        /// <summary>
        /// (internal) Gets The Reply Service indicate which service that has been responded.
        /// </summary>
        public CIPServiceCode ReplyService { get; private set; }

        /// <summary>
        /// (internal) Gets the Reserved filed value, which always set to Zero (unused).
        /// </summary>
        public byte Reserved { get; private set; }

        /// <summary>
        /// (internal) Gets the General Status for that infos whether MR service processed sucessfuly.
        /// </summary>
        public CIPGeneralSatusCode GeneralStatus { get; private set; }

        /// <summary>
        /// (internal) Gets Size of additional status in unit of 16-bit words.
        /// </summary>
        public byte SizeOfAdditionalStatus { get; private set; }

        /// <summary>
        /// (internal) Gets additional status may be a ushort array or empty.
        /// </summary>
        public ushort[] AdditionalStatus { get; private set; }

        /// <summary>
        /// (internal) Gets ResponseData may be byte array or empty.
        /// </summary>
        public byte[] ResponseData { get; private set; }

        /// <summary>
        /// (internal) Construct an object of <see cref="MRResponsePacket"/>.
        /// </summary>
        public MRResponsePacket()
        {
            AdditionalStatus = new UInt16[0];
            ResponseData = new byte[0];
            GeneralStatus = CIPGeneralSatusCode.Success;
        }

        #region IResiveItem Members

        /// <summary>
        /// (internal) Deserializes an object of <see cref="MRResponsePacket"/>.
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
            // Four bytes are the fixed header: reply service, reserved, general status and
            // additional-status size.
            if ((serializationStream.Length - serializationStream.Position) < (sizeof(byte) * 4))
            {
                throw new IOException("insufficient bytes for MRResponsePacket");
            }
            byte replyService = (byte)serializationStream.ReadByte();
            // Bit 0x80 marks a reply, and it is removed before the code is looked up, for example
            // 0x8E gives service 0x0E.
            if (!((replyService & 0x80) > 0))
            {
                throw new InvalidOperationException("Not a MRResponse!");
            }
            replyService = (byte)(replyService & ~0x80);
            // An unknown service or status code aborts the parse with NotSupportedException rather
            // than storing an undefined enum value.
            if (!Enum.IsDefined(typeof(CIPServiceCode), replyService))
            {
                throw new NotSupportedException("Unsupported CIPServiceCode");
            }
            ReplyService = (CIPServiceCode)replyService;

            Reserved = (byte)serializationStream.ReadByte();

            byte gssVal = (byte)serializationStream.ReadByte();
            if (!Enum.IsDefined(typeof(CIPGeneralSatusCode), gssVal))
            {
                throw new NotSupportedException("Unsupported CIPGeneralStatusCode");
            }
            GeneralStatus = (CIPGeneralSatusCode)gssVal;
            SizeOfAdditionalStatus = (byte)serializationStream.ReadByte();
            // The additional status is counted in 16-bit words, for example a size of 2 requires 4
            // more bytes.
            if ((serializationStream.Length - serializationStream.Position) < (SizeOfAdditionalStatus * 2))
            {
                throw new IOException("insufficient bytes for MRResponsePacket");
            }
            AdditionalStatus = new UInt16[SizeOfAdditionalStatus];
            byte[] uintConv = new byte[sizeof(UInt16)];
            for (int i = 0; i < SizeOfAdditionalStatus; ++i)
            {
                serializationStream.Read(uintConv, 0, uintConv.Length);
                AdditionalStatus[i] = BitConverter.ToUInt16(uintConv, 0);
            }
            // Everything left in the stream becomes response data, so the stream must end exactly
            // at the end of this packet.
            long bytesRemaining = serializationStream.Length - serializationStream.Position;
            ResponseData = new Byte[bytesRemaining];
            serializationStream.Read(ResponseData, 0, ResponseData.Length);
        }

        #endregion IResiveItem Members
    }
}
