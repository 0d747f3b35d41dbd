using System;
using System.IO;

using EthernetIPTool.EthernetIP.CIP;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// The TCP/IP interface object, read as status, capability, control, link path, configuration,
    /// host name, safety number, TTL and multicast data, in that order.
    /// </summary>
    public class TCPIPObject : IResiveItem
    {
        /// <summary>
        /// Checked only in the HostName setter; Deserialize fills the string without this limit.
        /// </summary>
        private const int MAX_HOST_NAME_LEN = 64;
        private const int SafetyNetworkNbSize = 6;

        #region Attributes

        /// <summary>
        /// Interface status.
        /// </summary>
        public TCPStatusInfo Status { get; private set; }

        /// <summary>
        /// Interface configuration capability.
        /// </summary>
        public TCPConfigCapInfo ConfigurationCapability { get; private set; }

        /// <summary>
        /// Interface configuration control.
        /// </summary>
        public TCPConfigCtrlInfo ConfigurationControl { get; private set; }

        /// <summary>
        /// Path to the physical link object.
        /// </summary>
        public ObjectPath PhysicalLinkObject { get; private set; }

        /// <summary>
        /// Interface configuration.
        /// </summary>
        public IfConfigInfo InterfaceConfiguration { get; private set; }

        // Not assigned in ctor since property use its own backing field.
        private CIPString _hostName = new CIPString() { Padded = true };
        /// <summary>
        /// Host name.
        /// </summary>
        public string HostName
        {
            get { return _hostName.Content; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                if (value.Length > MAX_HOST_NAME_LEN)
                    throw new ArgumentOutOfRangeException("string too long");

                _hostName.Content = value;
            }
        }

        // Not assigned in ctor since property use its own backing field.
        private byte[] _safetyNetworkNumber = new byte[SafetyNetworkNbSize];
        /// <summary>
        /// Safety network number.
        /// </summary>
        public byte[] SafetyNetworkNumber
        {
            get { return _safetyNetworkNumber; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                // A shorter value is zero-padded to 6 bytes in a new array; a longer one has only
                // its first 6 bytes copied into the existing array.
                if (value.Length < SafetyNetworkNbSize)
                {
                    _safetyNetworkNumber = new byte[SafetyNetworkNbSize];
                    Array.Copy(value, _safetyNetworkNumber, value.Length);
                    return;
                }

                Array.Copy(value, _safetyNetworkNumber, SafetyNetworkNbSize);
            }
        }

        /// <summary>
        /// Time-to-live value for multicast packets.
        /// </summary>
        public byte TTLValue { get; private set; }

        /// <summary>
        /// Multicast address configuration.
        /// </summary>
        public TCPMcastInfo McastConfig { get; private set; }
        #endregion

        public TCPIPObject()
        {
            Status = new TCPStatusInfo();
            ConfigurationCapability = new TCPConfigCapInfo();
            ConfigurationControl = new TCPConfigCtrlInfo();
            PhysicalLinkObject = new ObjectPath();
            InterfaceConfiguration = new IfConfigInfo();
            McastConfig = new TCPMcastInfo();
        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new TCPIPObject instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a TCPIPObject data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Each part checks its own length, so a short reply fails in whichever part runs out
            // of bytes first.
            Status.Deserialize(serializationStream);
            ConfigurationCapability.Deserialize(serializationStream);
            ConfigurationControl.Deserialize(serializationStream);
            PhysicalLinkObject.Deserialize(serializationStream);
            InterfaceConfiguration.Deserialize(serializationStream);
            _hostName.Deserialize(serializationStream);

            // This one checks the count actually read, since there is no length check before it.
            int read = serializationStream.Read(SafetyNetworkNumber, 0, SafetyNetworkNumber.Length);
            if (read != SafetyNetworkNumber.Length)
                throw new IOException("insufficient bytes for TCPIPObject");

            // ReadByte returns -1 at end of stream, which is checked before the value is narrowed
            // to a byte.
            read = serializationStream.ReadByte();
            if (read < 0)
                throw new IOException("insufficient bytes for TCPIPObject");

            TTLValue = (byte)read;

            McastConfig.Deserialize(serializationStream);
        }
    }
}
