using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// Multicast configuration: two single bytes, a 16-bit count and a 32-bit start address, 8
    /// bytes in all.
    /// </summary>
    public class TCPMcastInfo : IResiveItem
    {
        #region Attributes
       
        /// <summary>
        /// Attribute 8.1: multicast address allocation control
        /// </summary>
        public byte AllocControl { get; private set; }

        /// <summary>
        /// Attribute 8.2: reserved
        /// </summary>
        public byte Reserved { get; private set; }

        /// <summary>
        /// Attribute 8.3: number of multicast addresses
        /// </summary>
        public ushort NumMcast { get; private set; }

        /// <summary>
        /// Attribute 8.4: multicast start address
        /// </summary>
        public uint McastStartAddr { get; private set; }
        #endregion

        public TCPMcastInfo()
        {
        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new TCPMcastInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a TCPMcastInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 8)
                throw new IOException("insufficient bytes for TCPMcastInfo");

            byte[] data = new byte[4];            
            // The 8-byte check above ensures these ReadByte calls do not hit end of stream, so the
            // cast never sees -1.
            AllocControl = (byte)serializationStream.ReadByte();
            Reserved = (byte)serializationStream.ReadByte();

            // Only the first 2 buffer bytes are filled here; the next read overwrites all 4.
            serializationStream.Read(data, 0, 2);
            NumMcast = BitConverter.ToUInt16(data, 0);

            serializationStream.Read(data, 0, 4);
            McastStartAddr = BitConverter.ToUInt32(data, 0);
        }
    }
}
