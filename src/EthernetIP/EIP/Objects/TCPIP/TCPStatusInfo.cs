using EthernetIPTool.EthernetIP.Helper;
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// The interface status word; its low bits and bit 4 are decoded into properties.
    /// </summary>
    public class TCPStatusInfo : IResiveItem
    {
        #region Attributes
       
        /// <summary>
        /// Attribute 1.1: bits determine TCP object status
        /// </summary>
        private int _status;
        public int Status
        {
            get { return _status; }
            private set
            {
                // Setting the raw value re-decodes at once, so the decoded properties always match
                // Status.
                _status = value;
                // Decode structure.
                Decode();
            }
        }
        #endregion

        #region Special properties

        /// <summary>
        /// Interface configuration status taken from the lower bits of Status.
        /// </summary>
        public byte IfConfigStatus { get; private set; }

        /// <summary>
        /// Determine if the multicast pending bit is set.
        /// </summary>
        public bool McastPending { get; private set; }
        #endregion

        public TCPStatusInfo()
        {
        }

        #region Deserialization

        /// <summary>
        /// Deserializes an IInputItemStream to create a new TCPStatusInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a TCPStatusInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for TCPStatusInfo");

            byte[] data = new byte[4];            
            serializationStream.Read(data, 0, data.Length);
            Status = BitConverter.ToInt32(data, 0);
        }

        private void Decode()
        {
            BitArray bits = new BitArray(BitConverter.GetBytes(Status), 32);

            // Low 4 bits give IfConfigStatus, 0 to 15; a Status of 0x11 gives 1 with McastPending
            // set.
            IfConfigStatus = bits.GetBits(0, 4);
            McastPending = bits[4];
        }
        #endregion
    }
}
