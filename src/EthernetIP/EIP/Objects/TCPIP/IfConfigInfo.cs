using System;
using System.IO;

using EthernetIPTool.EthernetIP.CIP;

namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    /// <summary>
    /// Interface configuration: five 32-bit addresses then a padded domain-name string, both read
    /// and written in that order.
    /// </summary>
    public class IfConfigInfo : ISendItem, IResiveItem
    {
        /// <summary>
        /// Limits the DomainName setter only; a longer name can still arrive through Deserialize,
        /// which bypasses the setter.
        /// </summary>
        private const int MAX_DOMAIN_NAME_LEN = 48;

        #region "Attributes"

        /// <summary>
        /// Attribute 5.1: IP address
        /// </summary>
        public uint IpAddress { get; set; }

        /// <summary>
        /// Attribute 5.2: network mask
        /// </summary>
        public uint NetworkMask { get; set; }

        /// <summary>
        /// Attribute 5.3: gateway address
        /// </summary>
        public uint GatewayAddress { get; set; }

        /// <summary>
        /// Attribute 5.4: preferred nameserver
        /// </summary>
        public uint NameServer { get; set; }

        /// <summary>
        /// Attribute 5.5: alternative nameserver
        /// </summary>
        public uint NameServer2 { get; set; }

        // Not assigned in ctor since property use its own backing field.
        private CIPString _domainName = new CIPString() { Padded = true };
        /// <summary>
        /// Attribute 5.6: Domain Name
        /// </summary>
        public string DomainName
        {
            get { return _domainName.Content; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // The limit counts characters, not encoded bytes.
                if (value.Length > MAX_DOMAIN_NAME_LEN)
                    throw new ArgumentOutOfRangeException("string too long");

                _domainName.Content = value;
            }
        }
        #endregion

        public IfConfigInfo() : base()
        {
            // Goes through the setter so the backing string starts empty, never null.
            DomainName = "";
        }

        #region Serialization

        /// <summary>
        /// Serializes this data item to an IOutputItemStream
        /// </summary>
        /// <param name="serializationStream">Destination IOutputItemStream</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Serialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // attribute 5.1: IpAddress
            serializationStream.Write(BitConverter.GetBytes(IpAddress), 0, 4);

            // attribute 5.2: Network Mask
            serializationStream.Write(BitConverter.GetBytes(NetworkMask), 0, 4);

            // attribute 5.3: Gateway Address
            serializationStream.Write(BitConverter.GetBytes(GatewayAddress), 0, 4);

            // attribute 5.4: nameserver
            serializationStream.Write(BitConverter.GetBytes(NameServer), 0, 4);

            // attribute 5.5: nameserver2
            serializationStream.Write(BitConverter.GetBytes(NameServer2), 0, 4);

            // attribute 5.6: domain name
            _domainName.Serialize(serializationStream);
        }
        #endregion

        #region Deserialization

        /// <summary>
        /// Deserializes an IInputItemStream to create a new IfConfigInfo instance
        /// </summary>
        /// <param name="serializationStream">An IInputItemStream positioned at a IfConfigInfo data item</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentNullException("serializationStream");

            // Obtain minimum bytes for all not-bounded elements
            int byteMinimum = 22;
            // 22 is the 20 bytes of the five addresses plus 2 more for the start of the
            // domain-name string; the string's own read handles the rest.
            if ((serializationStream.Length - serializationStream.Position) < byteMinimum)
                throw new IOException("insufficient bytes for IfConfigInfo");

            byte[] data = new byte[4];              
            // attribute 5.1: IpAddress
            serializationStream.Read(data, 0, 4);
            IpAddress = BitConverter.ToUInt32(data, 0);

            // attribute 5.2: NetworkMask
            serializationStream.Read(data, 0, 4);          
            NetworkMask = BitConverter.ToUInt32(data, 0);

            // attribute 5.3: GatewayAddress
            serializationStream.Read(data, 0, 4);
            GatewayAddress = BitConverter.ToUInt32(data, 0);

            // attribute 5.4 Nameserver
            serializationStream.Read(data, 0, 4);
            NameServer = BitConverter.ToUInt32(data, 0);

            // attribute 5.5 Nameserver2
            serializationStream.Read(data, 0, 4);
            NameServer2 = BitConverter.ToUInt32(data, 0);

            // attribute 5.6 DomainName
            _domainName.Deserialize(serializationStream);
        }
        #endregion
    }
}
