#region 

using System;

#endregion

namespace EthernetIPTool.EthernetIP.Communication
{
    /// <summary>
    /// Encapsulates the results of a request to shutdown (EOT) a communication channel.
    /// </summary>
    public class ComChannelEotResultEventArgs : EventArgs
    {
      
        public ComChannelEotResultEventArgs(bool result, string error)
        {
            // Error must be a string even on success; an empty string is allowed.
            if (error == null)
                throw new ArgumentNullException("error");

            Result = result;
            Error = error;
        }

        /// <summary>
        /// The result of the EOT request.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Any error text.
        /// </summary>      
        public string Error { get; private set; }     
    }
}
