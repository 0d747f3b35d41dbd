using EthernetIPTool.EthernetIP.Helper;
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    public class TCPConfigCtrlInfo : IResiveItem, ISendItem
    {
        #region Attributes
 
        /// <summary>
        /// Attribute 3.1: bits determine the configuration mode; e.g. use DHCP Client
        /// </summary>
        private int _configurationControl;
        public int ConfigurationControl
        {
            get { return _configurationControl; }
            private set { _configurationControl = value; }
        }
        #endregion

        #region Special properties
        /// <summary>
        /// Start-up configuration taken from the lower bits of ConfigurationControl.
        /// </summary> 
        public TCPStartupConfig StartupConfiguration { get; set; }

        /// <summary>
        /// Determine if the DNS enable bit is set.
        /// </summary>
        public bool DnsEnable { get; set; }
        #endregion


        public TCPConfigCtrlInfo()  
        {
        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new TCPConfigCtrlInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a TCPConfigCtrlInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            if ((serializationStream.Length - serializationStream.Position) < 4)
                throw new IOException("insufficient bytes for TCPConfigCapInfo");

            byte[] data = new byte[4];
            serializationStream.Read(data, 0, data.Length);
            ConfigurationControl = BitConverter.ToInt32(data, 0);

            // Decode structure.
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

            // Encode rebuilds ConfigurationControl from the two properties, so bits above 4 read
            // earlier are written back as zero.
            Encode();

            serializationStream.Write(BitConverter.GetBytes(ConfigurationControl), 0, 4);
        }

        private void Decode()
        {
            BitArray bits = new BitArray(BitConverter.GetBytes(ConfigurationControl), 32);
            // The low 4 bits hold the start-up strategy: a value of 0x12 gives DhcpIfConfig (2)
            // with DnsEnable set by bit 4. Codes that TCPStartupConfig lacks throw.
            byte startupConfiguration = bits.GetBits(0, 4);

            if (!Enum.IsDefined(typeof(TCPStartupConfig), startupConfiguration))
                throw new NotSupportedException("Unsupported TCPStartupConfig");
            else
                StartupConfiguration = (TCPStartupConfig)startupConfiguration;

            DnsEnable = bits[4];
        }  

        private void Encode()
        {
            BitArray bits = new BitArray(32);

            // StartupConfiguration is at most 2, so its byte fits bits 0 to 3 and bit 4 is then
            // set separately from DnsEnable.
            bits.SetByte(0, (byte)StartupConfiguration);
            bits[4] = DnsEnable;

            ConfigurationControl = BitConverter.ToInt32(bits.ByteArray, 0);
        }
    }
}
