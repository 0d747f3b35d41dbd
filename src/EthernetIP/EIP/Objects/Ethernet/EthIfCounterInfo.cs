using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// Eleven 32-bit interface counters in fixed order, 11 × 4 = 44 bytes, which is the minimum
    /// checked in Deserialize.
    /// </summary>
    public class EthIfCounterInfo : IResiveItem
    {
        #region Attributes

        /// <summary>
        /// Octets received on the interface
        /// </summary>
        public uint InOctets { get; private set; }

        /// <summary>
        /// Unicast packets received on the interface
        /// </summary>
        public uint InUcastPackets { get; private set; }

        /// <summary>
        /// Non-unicast packets received on the interface		
        /// </summary>
        public uint InNUcastPackets { get; private set; }

        /// <summary>
        /// Inbound packets received on the interface but discarded
        /// </summary>
        public uint InDiscards { get; private set; }

        /// <summary>
        /// Inbound packets with detected errors(only those errors not counted elsewhere)
        /// </summary>
        public uint InErrors { get; private set; }

        /// <summary>
        /// Inbound packets discarded due to unsupported protocol
        /// </summary>
        public uint InUnknownProtos { get; private set; }

        /// <summary>
        /// Octets transmitted on the interface
        /// </summary>
        public uint OutOctets { get; private set; }

        /// <summary>
        /// Unicast packets transmitted on the interface
        /// </summary>
        public uint OutUcastPackets { get; private set; }

        /// <summary>
        /// Non-unicast packets transmitted on the interface
        /// </summary>
        public uint OutNUcastPackets { get; private set; }

        /// <summary>
        /// Outbound packets that were discarded by the device even though no errors were detected
        /// </summary>
        public uint OutDiscards { get; private set; }

        /// <summary>
        /// Outbound packets that could not be transmitted because of errors
        /// </summary>
        public uint OutErrors { get; private set; }
        #endregion

        public EthIfCounterInfo()
        {

        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new EthIfCounterInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a EthIfCounterInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 44)
                throw new IOException("insufficient bytes for EthIfCounterInfo");

            // One 4-byte buffer is reused for every counter; the 44-byte check above guarantees
            // each read can be filled.
            byte[] data = new byte[4];          
            serializationStream.Read(data, 0, 4);
            // The order of these reads follows the wire layout; moving one shifts every later
            // counter.
            InOctets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            InUcastPackets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            InNUcastPackets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            InDiscards = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            InErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            InUnknownProtos = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            OutOctets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            OutUcastPackets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            OutNUcastPackets = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            OutDiscards = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            // A counter that wraps past uint.MaxValue shows up here as a smaller number; no wrap
            // is detected.
            OutErrors = BitConverter.ToUInt32(data, 0);
        }
    }
}
