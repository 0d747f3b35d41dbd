/*
 * Byte attribute IDs of the TCP/IP Interface object, listed by number.
 */
namespace EthernetIPTool.EthernetIP.EIP.Objects.TCPIP
{
    internal enum TcpAttribute : byte
    {
        ConfigControl = 0x03,
        InterfaceConfig = 0x05,
        HostName = 0x06
    }
}
