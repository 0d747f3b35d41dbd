using System.IO;
using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager
{
	/// <summary>
	/// ForwardClose successfully packed
	/// </summary>
	internal class ForwardCloseSuccessPacket : IResiveItem
	{
		public ushort ConnectionSerialNumber;
		public ushort OriginatorVendorID;
		public uint OriginatorSerialNumber;
		public byte AppReplySize;
		public byte Reserved;
		public byte[] AppReply;

		public ForwardCloseSuccessPacket()
		{
			AppReply = new byte[0];
		}

		public void Deserialize(Stream serializationStream)
		{
			if (serializationStream == null)
			{
				throw new global::System.ArgumentNullException("serializationStream");
			}

			// Minimum FwdClose success packet length
			int minLength = 10;
			// Ten bytes cover the fixed fields, 2 + 2 + 4 + 1 + 1, that come before the reply
			// data.
			if ((serializationStream.Length - serializationStream.Position) < minLength)
			{
				throw new IOException("insufficient bytes for ForwardCloseSuccessPacket");
			}

			// One four-byte buffer serves every field; values are decoded in host byte order.
			var buffer = new byte[4];
			serializationStream.Read(buffer, 0, 2);
			ConnectionSerialNumber = global::System.BitConverter.ToUInt16(buffer, 0);
			serializationStream.Read(buffer, 0, 2);
			OriginatorVendorID = global::System.BitConverter.ToUInt16(buffer, 0);
			serializationStream.Read(buffer, 0, 4);
			OriginatorSerialNumber = global::System.BitConverter.ToUInt32(buffer, 0);
			AppReplySize = (byte)serializationStream.ReadByte();
			Reserved = (byte)serializationStream.ReadByte();
			// AppReplySize counts 16-bit words.
			AppReply = new byte[AppReplySize * 2];

			// The reply length is known only after the fixed fields are read, so it is checked
			// separately; it is at most 255 words, 510 bytes.
			if ((serializationStream.Length - serializationStream.Position) < AppReply.Length)
			{
				throw new IOException("insufficient bytes for ForwardCloseSuccessPacket, AppReply data.");
			}
			serializationStream.Read(AppReply, 0, AppReply.Length);
		}
	}
}
