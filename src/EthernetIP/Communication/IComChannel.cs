using System;
using System.Linq;

namespace EthernetIPTool.EthernetIP.Communication
{
    /// <summary>
    /// Configuration of a logical TCP communication channel
    /// </summary>
    public interface IComChannel
    {
        #region Properties

        /// <summary>
        /// Returns the connection status of a <see cref="IComChannel"/>
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Description of the connection
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Exception error message received during last connecting attempt
        /// </summary>
        string ConnectError { get; }

        #endregion

        #region Methods public

        /// <summary>
        /// Establishes connection to the specified channel.
        /// </summary>
        /// <returns>
        /// False if connecting was not successful, check <see cref="ConnectError"/> for error details
        /// </returns>
        bool Connect();

        /// <summary>
        /// Ends connection to the party endpoint
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Attempts to transmit the specified byte array buffer to the channel 
        /// </summary>
        /// <param name="buffer">The byte array to transmit</param>
        /// <param name="offset">The starting offset in buffer</param>
        /// <param name="count">Number of bytes in the buffer to be transmitted</param>
        void TransmitAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Gets data from the channel if the channel has a data pending
        /// </summary>
        /// <returns>
        /// Byte array containing the data, null if no data arrived
        /// </returns>
        byte[] Read();

        /// <summary>
        /// Clears the read buffer
        /// </summary>
        void ClearReadBuffer();

        #endregion

        #region Events

        /// <summary>
        /// Notifies other object of the transmitted data status
        /// </summary>
        event EventHandler<ComChannelEotResultEventArgs> Eot;

        /// <summary>
        /// Notifies other object of the pending data to be read
        /// </summary>
        event EventHandler<EventArgs> RxData;

        /// <summary>
        /// Notifies other object of closed communication channel in order of remote station
        /// </summary>
        event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;

        #endregion
    }
}
