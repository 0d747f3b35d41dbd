using System;

namespace EthernetIPTool.EthernetIP.Communication
{
    /// <summary>
    /// Encapsulated information about a communication channel that gracefully or ungracefully closes.
    /// </summary>
    public class ComChannelClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Gracefully is true for an EOT-driven close and false otherwise.
        /// </summary>
        public ComChannelClosedEventArgs(bool gracefully)
        {
            Gracefully = gracefully;
        }

        /// <summary>
        /// True if the channel closed gracefully (EOT), otherwise false.
        /// </summary>
        public bool Gracefully { get; private set; }   
    }
}
