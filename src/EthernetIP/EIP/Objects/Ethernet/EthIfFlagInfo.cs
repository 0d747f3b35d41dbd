using EthernetIPTool.EthernetIP.Helper;
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// The interface flags attribute: one 32-bit word from which the status bits are decoded.
    /// </summary>
    public class EthIfFlagInfo : IResiveItem
    {
        #region Attributes
        /// <summary>
        /// Attribute 2.1: interface flags as single int
        /// </summary>
        public int Flags { get; private set; }

        /// <summary>
        /// Attribute 2.2.1: interface status : inactive = 0 / active = 1
        /// </summary>
        public bool LinkStatus { get; private set; }

        /// <summary>
        /// Attribute 2.2.2 communication mode: half-duplex = 0/ full-duplex = 1
        /// </summary>
        public bool FullDuplex { get; private set; }

        /// <summary>
        /// Attribute 2.2.3 negotiation status
        /// </summary>
        public EthIfNegotiationStatus NegotiationStatus { get; private set; }

        /// <summary>
        /// Attribute 2.2.6 manual setting requires reset: false = 0/true = 1 
        /// </summary>
        public bool ManualSetRequiresReset { get; private set; }

        /// <summary>
        /// Attribute 2.2.7 local hardware fault: false = 0/true = 1
        /// </summary>
        public bool LocalHardwareFault { get; private set; }
        #endregion

        public EthIfFlagInfo()
        {

        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new EthIfFlagInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a EthIfFlagInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for EthIfFlagInfo");

            byte[] data = new byte[4];             
            serializationStream.Read(data, 0, 4);
            Flags = BitConverter.ToInt32(data, 0);

            // Decode structure.
            Decode();
        }
 
        /// <summary>
        /// Decodes the data from the Flags property.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        private void Decode()
        {
            // Bits 0 and 1 are link and duplex, bits 2 to 4 the negotiation status, bits 5 and 6
            // the reset and fault flags; higher bits are ignored.
            BitArray bits = new BitArray(BitConverter.GetBytes(Flags), 32);

            LinkStatus = bits[0];

            FullDuplex = bits[1];

            // Takes three bits starting at bit 2; for Flags 0x0D (binary 01101) the value is 3,
            // SuccNegSpeedAndDuplex, with the link up. Values 5 to 7 fail Enum.IsDefined and the
            // whole flag parse throws.
            byte ns = bits.GetBits(2, 3);
            if (!Enum.IsDefined(typeof(EthIfNegotiationStatus), ns))
                throw new NotSupportedException("Unsupported NegotiationStatus");

            NegotiationStatus = (EthIfNegotiationStatus)ns;

            ManualSetRequiresReset = bits[5];

            LocalHardwareFault = bits[6];
        }
    }
}
