using EthernetIPTool.EthernetIP.CIP;
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    public class EthernetLinkObject : IResiveItem
    {
        #region Attributes
        /// <summary>
        /// Attribute 1: Interface speed in megabits per second.
        /// </summary>
        public uint InterfaceSpeed { get; private set; }

        /// <summary>
        /// Attribute 2: Interface status flags.
        /// </summary>
        public EthIfFlagInfo InterfaceFlags { get; private set; }

        // Not assigned in ctor since property use its own backing field.
        private byte[] _macAddr = new byte[6];
        /// <summary>
        /// Attribute 3: MAC layer address.
        /// </summary>
        public byte[] MacAddr
        {
            get { return _macAddr; }
            private set
            {
                if (value == null)
                    throw new ArgumentException();
                else if (value.Length != 6)
                    throw new ArgumentOutOfRangeException();

                _macAddr = value;
            }
        }

        /// <summary>
        /// Attribute 4: Interface Counters.
        /// </summary>
        public EthIfCounterInfo InterfaceCounters { get; private set; }

        /// <summary>
        /// Attribute 5: Media Counters.
        /// </summary>
        public EthMediaCounterInfo MediaCounters { get; private set; }

        /// <summary>
        /// Attribute 6: Interface control.
        /// </summary>
        public EthIfControlInfo InterfaceControl { get; private set; }  

        /// <summary>
        /// Attribute 7: Type of interface: twisted pair, fiber, internal.
        /// </summary>      
        public EthIfType InterfaceType { get; private set; }

        /// <summary>
        /// Attribute 8: State of the interface
        /// </summary>
        public EthIfState InterfaceState { get; private set; }

        /// <summary>
        /// Attribute 9: Administrative state: enable, disable.
        /// </summary>
        public byte AdminState { get; private set; }

        // Not assigned in ctor since property use its own backing field.
        private CIPShortString _interfaceLabel = new CIPShortString() { Padded = false };
        /// <summary>
        /// Attribute 10: Interface label.
        /// </summary>
        public string InterfaceLabel
        {
            get { return _interfaceLabel.Content; }
            private set
            {
                if (value == null)
                    throw new ArgumentNullException();

                _interfaceLabel.Content = value;
            }
        }
        #endregion

        /// <summary>
        /// Each sub-object is created once and refilled by every Deserialize call; the empty label
        /// keeps InterfaceLabel non-null before the first read.
        /// </summary>
        public EthernetLinkObject() : base()
        {
            InterfaceFlags = new EthIfFlagInfo();
            InterfaceCounters = new EthIfCounterInfo();
            MediaCounters = new EthMediaCounterInfo();
            InterfaceControl = new EthIfControlInfo();
            InterfaceLabel = "";
        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new EthernetLinkObject instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a EthernetLinkObject data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for EthernetLinkObject");

            // Scratch buffer for the 4-byte speed; the up-front check guarantees only these 4
            // bytes, and every later attribute checks its own length.
            byte[] data = new byte[4];
            // attribute 1: InterfaceSpeed
            serializationStream.Read(data, 0, 4);
            // BitConverter follows the host byte order, so this decodes the wire value as
            // little-endian only on a little-endian machine.
            InterfaceSpeed = BitConverter.ToUInt32(data, 0);

            // attribute 2: InterfaceFlags
            InterfaceFlags.Deserialize(serializationStream);

            // attribute 3: MacAddr
            if ((serializationStream.Length - serializationStream.Position) < MacAddr.Length)
                throw new IOException("insufficient bytes for EthernetLinkObject");

            // Reads straight into the existing backing array, so a caller holding the MacAddr
            // reference sees it change; it always stays 6 bytes.
            serializationStream.Read(MacAddr, 0, MacAddr.Length);

            // attribute 4: InterfaceCounters
            InterfaceCounters.Deserialize(serializationStream);

            // attribute 5: MediaCounters
            MediaCounters.Deserialize(serializationStream);

            // attribute 6: InterfaceControl
            InterfaceControl.Deserialize(serializationStream);

            // attribute 7-9:
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for EthernetLinkObject");

            // Attributes 7 to 9 are one byte each and come right after the control block; the
            // 4-byte check above covers all three plus one byte.
            byte ifType = (byte)serializationStream.ReadByte();
            // Enum.IsDefined needs the boxed value to be of the enum's underlying type, which is
            // why ifType stays a byte; values such as 0x04 throw here.
            if (!Enum.IsDefined(typeof(EthIfType), ifType))
                throw new NotSupportedException("EthIfType not supported");

            InterfaceType = (EthIfType)ifType;

            byte ifState = (byte)serializationStream.ReadByte();
            // Only 0x00 to 0x03 pass this check; any other state code stops the parse before the
            // label is read.
            if (!Enum.IsDefined(typeof(EthIfState), ifState))
                throw new NotSupportedException("EthIfState not supported");

            InterfaceState = (EthIfState)ifState;
            
            // AdminState is kept as a raw byte with no range check.
            AdminState = (byte)serializationStream.ReadByte();
            
            // attribute 10: InterfaceLabel
            _interfaceLabel.Deserialize(serializationStream);
        }
    }
}
