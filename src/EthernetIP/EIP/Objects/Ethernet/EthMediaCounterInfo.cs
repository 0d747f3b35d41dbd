using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// Twelve 32-bit media counters in fixed order, 12 × 4 = 48 bytes, the minimum checked in
    /// Deserialize.
    /// </summary>
    public class EthMediaCounterInfo : IResiveItem
    {
        #region Attributes

        /// <summary>
        /// Attribute 5.1: Number of frames received that are not an integral number of octets in length
        /// </summary>
        public uint AlignmentErrors { get; private set; }

        /// <summary>
        /// Attribute 5.2: frame errors sent or received
        /// </summary>
        public uint FCSErrors { get; private set; }

        /// <summary>
        /// Attribute 5.3: Counts the number of times that a frame is transmitted successfully after one collision
        /// </summary>
        public uint SingleCollisions { get; private set; }

        /// <summary>
        /// Attribute 5.4: Counts the number of times that a frame is transmitted successfully after more than one collision
        /// </summary>
        public uint MultipleCollisions { get; private set; }

        /// <summary>
        /// Attribute 5.5: Number of times that SQE(the heartbeat signal) soon after a frame is transmitted
        /// </summary>
        public uint SQETestErrors { get; private set; }

        /// <summary>
        /// Attribute 5.6: Counts the number of times that the first frame transmission attempt is delayed because the network is busy
        /// </summary>
        public uint DeferredTransmissions { get; private set; }

        /// <summary>
        /// Attribute 5.7: Counts the number of times that a collision is detected after the slot time
        /// </summary>
        public uint LateCollisions { get; private set; }

        /// <summary>
        /// Attribute 5.8: Counts the number of frames that fail due to excessive collisions.
        /// </summary>
        public uint ExcessiveCollisions { get; private set; }

        /// <summary>
        /// Attribute 5.9: Counts the number of frames that fail due to internal MAC sub layer transmit errors
        /// </summary>
        public uint MacTransmitErrors { get; private set; }

        /// <summary>
        /// Attribute 5.10: Number of times that the carrier sense condition was lost or never asserted when attempting to transmit a frame
        /// </summary>
        public uint CarrierSenseErrors { get; private set; }

        /// <summary>
        /// Attribute 5.11: Number of frames received that exceed the maximum permitted frame size
        /// </summary>
        public uint FrameTooLong { get; private set; }

        /// <summary>
        /// Attribute 5.12: Number of frames that fail due to internal MAC sub layer receive errors
        /// </summary>
        public uint MacReceiveErrors { get; private set; }
        #endregion

        public EthMediaCounterInfo()
        {

        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new EthMediaCounterInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a EthMediaCounterInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 48)
                throw new IOException("insufficient bytes for MediaCounterInfo");

            // One 4-byte buffer is reused; the 48-byte check guarantees each of the twelve reads
            // has data.
            byte[] data = new byte[4];              
            serializationStream.Read(data, 0, 4);
            // The read order matches the wire layout; inserting or moving a counter shifts every
            // value after it.
            AlignmentErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            FCSErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            SingleCollisions = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            MultipleCollisions = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            SQETestErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            DeferredTransmissions = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            LateCollisions = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            ExcessiveCollisions = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            MacTransmitErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            CarrierSenseErrors = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            FrameTooLong = BitConverter.ToUInt32(data, 0);

            serializationStream.Read(data, 0, 4);
            // Last counter; the stream is left positioned just past the 48-byte block.
            MacReceiveErrors = BitConverter.ToUInt32(data, 0);
        }
    }
}
