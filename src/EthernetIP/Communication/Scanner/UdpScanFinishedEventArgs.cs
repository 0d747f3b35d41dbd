using System;
using System.Collections.Generic;

namespace EthernetIP.Communication.Scanner
{
    /// <summary>
    /// Event Args for a finished UDP Scan
    /// </summary>
    internal class UdpScanFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Get or Set Result
        /// </summary>
        public UdpScanResult Result { get; set; }

        /// <summary>
        /// Get Err Message
        /// </summary>
        public List<string> ErrMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the UdpScanFinishedEventArgs class.
        /// </summary>
        /// <param name="result"></param>
        public UdpScanFinishedEventArgs(UdpScanResult result)
        {
            Result = result;
            // Starts empty. The scanner adds one entry per address whose socket call failed and
            // also sets Result to Error, so a Success result always has an empty list.
            ErrMessage = new List<string>();
        }
    }
}
