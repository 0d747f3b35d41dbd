using System;
using System.IO;

using EthernetIPTool.EthernetIP.Helper;

namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// Interface control: 2 bytes of control bits followed by 2 bytes of forced speed, 4 bytes in
    /// all, both read and written.
    /// </summary>
    public class EthIfControlInfo : IResiveItem, ISendItem
    { 
        #region "Attributes"   
     
        /// <summary>
        /// Attribute 6.1: bits determine several control aspects of the interface
        /// </summary>
        public short ControlBits { get; private set; }

        /// <summary>
        /// Attribute 6.2: forced interface speed in MBits
        /// </summary>
        public ushort ForcedInterfaceSpeed { get; set; }
        #endregion "Attributes"

        #region Special properties

        /// <summary>
        /// Determine if the autonegotiate property is set.
        /// </summary>
        public bool AutoNegotiate { get; set; }

        /// <summary>
        /// Determine if the ForcedDuplexMode property is set.
        /// </summary>
        public bool ForcedDuplexMode { get; set; }
        #endregion
        public EthIfControlInfo()
        {
            
        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new EthIfControlInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a EthIfControlInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for TCPStatusInfo");

            // The buffer is 4 bytes but only the first 2 are filled for each 16-bit field; ToInt16
            // and ToUInt16 read just those 2.
            byte[] data = new byte[4]; 
            serializationStream.Read(data, 0, 2);   
            ControlBits = BitConverter.ToInt16(data, 0);
            
            serializationStream.Read(data, 0, 2);
            ForcedInterfaceSpeed = BitConverter.ToUInt16(data, 0);

            // Refreshes AutoNegotiate and ForcedDuplexMode from the bits just read, overwriting
            // any values set earlier.
            Decode();
        }

        /// <summary>
        /// Serializes this data item to an IOutputItemStream
        /// </summary>
        /// <param name="serializationStream">Destination IOutputItemStream</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Encode rebuilds ControlBits from the two flags, so bits other than 0 and 1 that were
            // read earlier are written back as zero.
            Encode();

            serializationStream.Write(BitConverter.GetBytes(ControlBits), 0, 2);
            // The speed is written as it stands; the bit flags do not change it.
            serializationStream.Write(BitConverter.GetBytes(ForcedInterfaceSpeed), 0, 2);  
        }

        /// <summary>
        /// Decodes the data from the ControlBits property.
        /// </summary>
        private void Decode()
        {
            // Bit 0 is the least significant bit of the first little-endian byte, so ControlBits
            // 0x0003 sets both flags.
            BitArray bits = new BitArray(BitConverter.GetBytes(ControlBits), 16);

            AutoNegotiate = bits[0];
            ForcedDuplexMode = bits[1];
        }

        /// <summary>
        /// Encodes the data into the ControlBits property.
        /// </summary>
        private void Encode()
        {
            BitArray bits = new BitArray(16);

            bits[0] = AutoNegotiate;
            bits[1] = ForcedDuplexMode;

            ControlBits = BitConverter.ToInt16(bits.ByteArray, 0);
        }
    }
}
