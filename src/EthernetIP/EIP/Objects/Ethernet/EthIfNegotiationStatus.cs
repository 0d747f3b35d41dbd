namespace EthernetIPTool.EthernetIP.EIP.Objects.Ethernet
{
    /// <summary>
    /// This attribute indicates the status of Ethernet Link auto-negotiation.
    /// </summary>
    public enum EthIfNegotiationStatus : byte
    {
        /// <summary>
        /// Values mirror the status byte reported by the device; codes outside 0 to 4 can still
        /// arrive after a cast.
        /// </summary>
        AutoNegInProgress = 0,
        AutoNegAndSpeedDetectFailed = 1,
        AutoNegFailedButSpeedDetect = 2,
        SuccNegSpeedAndDuplex = 3,
        AutoNegNotAttempted = 4,
    }
}
