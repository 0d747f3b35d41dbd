/*
 * Carries the decoded identity items of one ListIdentity reply together with the inherited sender
 * address.
 */
namespace EthernetIP.Communication.Scanner
{
    internal class ListIdResponseEventArgs : UdpResponseEventArgs
    {
        public EthernetIPTool.EthernetIP.CIP.IdentityItem[] IdItems
        {
            get;
            set;
        }
    }
}
