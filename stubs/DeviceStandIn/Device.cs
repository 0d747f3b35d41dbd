// Stand-in for a field device: the state that DeviceStandIn answers from. Not a device.
namespace DeviceStandIn
{
    /// <summary>
    /// One played device: an EtherNet/IP device, or a TORRELIO module when IsModule is set.
    /// </summary>
    public class Device
    {
        public string IpAddr { get; set; } = "";
        public string MacAddr { get; set; } = "";
        public string HostName { get; set; } = "";
        public string SubnetMask { get; set; } = "255.0.0.0";
        public string Gateway { get; set; } = "0.0.0.0";
        public string NameServer { get; set; } = "0.0.0.0";
        public string NameServer2 { get; set; } = "0.0.0.0";
        public bool DhcpEnabled { get; set; }
        public string ProductName { get; set; } = "";
        public bool IsModule { get; set; }

        /// <summary>
        /// A module's password; empty means none is asked for.
        /// </summary>
        public string Password { get; set; } = "";

        /// <summary>
        /// Assembly 150, attribute 3: the data of the last cyclic output.
        /// </summary>
        public byte[] AssemblyData { get; set; } = new byte[6];
    }
}
