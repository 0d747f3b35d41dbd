using EthernetIPTool.EthernetIP.Helper;
using System;
using System.IO;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// The configuration capability bit map; only bits 0 to 4 are decoded into flags.
    /// </summary>
    public class TCPConfigCapInfo : IResiveItem
    {
        #region Attributes

        /// <summary>
        /// Attribute 2.1: Bit map identifying the the optional host configuration features of this
        /// module that are supported, e.g. DHCP.
        /// </summary>
        private int _configCapability;
        public int ConfigCapability
        {
            get { return _configCapability; }
            set
            {
                // Setting the raw value always re-decodes, so the flag properties never fall
                // behind the bit map.
                _configCapability = value;
                Decode();
            }
        }
        #endregion
        #region "Special properties"

        /// <summary>
        /// Determine if the supports BootP Client bit is set.
        /// </summary>
        public bool BootpClient { get; private set; }

        /// <summary>
        /// Determine if the Supports DNS Client bit is set.
        /// </summary>
        public bool DnsClient { get; private set; }

        /// <summary>
        /// Determine if the supports DHCP Client bit is set.
        /// </summary>
        public bool DhcpClient { get; private set; }

        /// <summary>
        /// Determine if the supports DHCP-DNS Update bit is set.
        /// </summary>
        public bool DhcpDnsUpdate { get; private set; }

        /// <summary>
        /// Determine if the Interface Configuration attribute is settable
        /// </summary>
        public bool ConfigurationSettable { get; set; }
        #endregion


        public TCPConfigCapInfo()
        {

        }

        /// <summary>
        /// Deserializes an IInputItemStream to create a new TCPConfigCapInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a TCPConfigCapInfo data item</param>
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
            ConfigCapability = BitConverter.ToInt32(data, 0);
        }

        private void Decode()
        {
            // Only the 5 low bits are used; for 0x14 (binary 10100) DhcpClient and
            // ConfigurationSettable are true.
            BitArray bits = new BitArray(BitConverter.GetBytes(ConfigCapability), 5);

            BootpClient = bits[0];
            DnsClient = bits[1];
            DhcpClient = bits[2];
            DhcpDnsUpdate = bits[3];
            ConfigurationSettable = bits[4];
        }
    }
}
