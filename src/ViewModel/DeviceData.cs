namespace EthernetIPTool.ViewModel
{
    /// <summary>
    /// The values of one device as found by the scans and read from it. The strings start empty,
    /// never null, since ConfigData validates them.
    /// </summary>
    public class DeviceData
    {
        public DeviceData()
        {
            IpAddr = "";
            SubnetMask = "";
            Gateway = "";
            NameServer = "";
            NameServer2 = "";
            HostName = "";
            MacAddr = "";
            ProductName = "";
        }

        public string IpAddr { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string NameServer { get; set; }
        public string NameServer2 { get; set; }
        public string HostName { get; set; }
        public string MacAddr { get; set; }
        public bool DHCPEnabled { get; set; }
        public bool PasswordEnabled { get; set; }

        /// <summary>
        /// The identity's product name, or the module type of a TORRELIO module.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// True when the device answered the TORRELIO module scan; it is then configured by the
        /// TORRELIO configure message instead of explicit messaging.
        /// </summary>
        public bool IsTORRELIO { get; set; }

        public DeviceData Clone()
        {
            return (DeviceData)MemberwiseClone();
        }
    }
}
