using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;

namespace EthernetIPTool.EthernetIP.Communication.TCP
{
    /// <summary>
    /// Provides a TCP communication channel.
    /// </summary>
    /// <remarks>
    /// Class implements <see cref="IComChannel"/> interface for 
    /// EtherNet/IP (Ethernet Industrial Protocol) specific TCP communication.
    /// The communication is asynchronous.
    /// </remarks>
    internal class TCPCom : System.IDisposable, IComChannel
    {
        /// <summary>
        /// (Internal) Reprisents TCP Port Number which is default
        /// to <b>8000</b> for communication between endpoints.
        /// </summary>
        const int DEF_PORT = 8000;

        /// <summary>
        /// (Internal) Represents hostname that used in communication 
        /// which is default for this class to Loopback Address (<b>127.0.0.1</b>).
        /// </summary>
        const string DEF_HOST_NAME = "127.0.0.1";

        /// <summary>
        /// (Public) Defines maximum length of EtherNeT Frame Data Size
        /// typical for IEEE802.3.
        /// </summary>
        public const int MAX_ETH_FRAME_DATA_SIZE = 1500;   // IEEE802.3

        // (Internal) Determines whether an object has been already disposed
        private bool _disposed = false;

        // (Internal) Holds TcpClient object reference
        private TcpClient _tcpClient = null;

        // (internal) Holds TCP Network stream reference
        private NetworkStream _netStream = null;

        // (internal) Reprisents Asynchronus IO result from begin Write (transmit) operation
        private System.IAsyncResult _arWriteAsync = null;

        // (Internal) It is a buffer which used in read operation
        private byte[] _rxBuffer = null;
        // (Internal) Reprisents all accumulated RX data 
        private List<byte> _rxData = new List<byte>();
        // (Internal) Reprisents object to synchronize access to _rxData
        private object _syncRxData = new object();

        // (Internal) Reprisents hostname to connect 
        private string _hostName = DEF_HOST_NAME;
        // (Internal) Reprisents TCP port to use
        private int _port = DEF_PORT;
        // (Internal) Reprisents read buffer size
        private int _readBuffSize = 1024;

        // (Internal) Holds connection error message
        private string _connectError = "";

        /// <summary>
        /// (public) Construct an object of <see cref="TCPCom"/>.
        /// </summary>
        public TCPCom()
        { }

        #region TCP Specific properties

        /// <summary>
        /// (public) Gets or Sets HostName of target to connect.
        /// </summary>
        /// <value>Hostname to connect</value>
        /// <overloads>
        /// HostName property has two overloads, both of which are used
        /// to store and retrive hostname (or IP Address in decimal dot 
        /// or dotted notation) of target to connect.
        /// </overloads>
        public string HostName
        {
            // The host name is only read when Connect runs, so changing it while connected has no
            // effect until the next Connect after a Disconnect.
            get
            {
                return _hostName;
            }
            set
            {
                // Null is rejected here so that Description and TcpClient.Connect never receive a
                // null host; an empty string is still accepted and fails only at Connect time.
                if (value == null)
                {
                    throw new ArgumentNullException("HostName");
                }
                _hostName = value;
            }
        }

        /// <summary>
        /// (public) Gets or Sets TCP Port number to connect.
        /// </summary>
        /// <value>TCP Port number of target to connect</value>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                // The range 1 to 65535 is the valid TCP port range, and zero is refused as well,
                // so a bad port is caught at the setter rather than inside TcpClient.Connect.
                if (value < 1 || value > 65535)
                {
                    throw new ArgumentOutOfRangeException("Port");
                }
                _port = value;
            }
        }

        /// <summary>
        /// (public) Gets or Sets read buffer size.
        /// </summary>
        /// <value>Size of read buffer</value>
        public int ReadBuffSize
        {
            get
            {
                return _readBuffSize;
            }
            set
            {
                // The size is read only when Connect allocates the receive buffer, so a change
                // takes effect on the next connection, and a zero-length buffer could never report
                // received data.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("ReadBuffSize");
                }
                _readBuffSize = value;
            }
        }

        #endregion TCP Specific properties

        #region IComChannel Members

        /// <summary>
        /// (public) Gets a value indicating whether the underlying interface is connected or not.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // A channel that was never connected, or that Close has released, has no client,
                // so this reports false instead of throwing.
                if (_tcpClient == null) return false;
                return _tcpClient.Connected;
            }
        }

        /// <summary>
        /// (public) Gets a <see cref="string"/> text describing/represeting target of the 
        /// underlying communication interface/channel.
        /// </summary>
        public string Description
        {
            get { return HostName + ":" + Port; }
        }

        /// <summary>
        /// (public) Establishes a communication connection.
        /// </summary>
        /// <remarks>
        /// Connect method tries establish a TCP connection to the specified target
        /// on the specified port/socket. If success return true else false.
        /// The description of failure can be retrieve from <see cref="ConnectError"/> property.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// If connection already established.
        /// </exception>
        /// <returns>
        /// Returns <b>true</b> if the estabishment of the connection was successful
        /// else <b>false</b>
        /// </returns>
        public bool Connect()
        {
            // If we already have a connection, then throw a InvalidOperationException
            if (_tcpClient != null)
                throw new InvalidOperationException("Connect without Disconnect");

            // Only SocketException is caught, so other failures such as a null or unresolvable
            // host of another kind, or an error from GetStream, reach the caller and leave
            // _tcpClient set, which makes the next Connect throw InvalidOperationException.
            try
            {
                // First of all we changes _disposed to false in case reconnection
                _disposed = false;

                // Instanciate an object of TCP Client
                _tcpClient = new TcpClient();

                // Establish TCP Connection
                _tcpClient.Connect(HostName, Port);

                // Get the Network stream
                _netStream = _tcpClient.GetStream();

                // Instanciate buffer according to the Read Buffer Size
                _rxBuffer = new byte[ReadBuffSize];

                // Clear previously accumulated RX Data 
                ClearRxData();

                // Start reading
                _netStream.BeginRead(_rxBuffer, 0, _rxBuffer.Length, NetStreamReadDone, _netStream);

                // Clear connnection error
                _connectError = "";

                // return true to indicate that the connection has been established
                return true;
            }
            catch (SocketException e)
            {
                // The message is kept so the caller can read it from ConnectError after a false
                // return.
                _connectError = e.Message;

                // Close releases the half-built client and sets _tcpClient back to null, so a
                // later Connect does not see a leftover connection and throw.
                Close();

                return false;
            }
        }

        /// <summary>
        /// (public) Abort connection.
        /// </summary>
        public void Disconnect()
        {
            // Disconnect and Close are the same operation; both release the stream and the client
            // so that Connect may be called again.
            Close();
        }

        /// <summary>
        /// (public) Transmits a block of data asynchronous.
        /// </summary>
        /// <remarks>
        /// TransmitAsync method used to initiate an asynchronous write operation
        /// to send a block of data to the target. If the write operation is successful,
        /// a <see cref="Eot"/> event will be fired with the request parameter
        /// <see cref="ComChannelEotResultEventArgs.Succeeded"/> is set to true. 
        /// If the operation fails the request parameter <see cref="ComChannelEotResultEventArgs.Succeeded"/> 
        /// is set to false and the cause is specified by
        /// the request parameter <see cref="ComChannelEotResultEventArgs.Cause"/>
        /// </remarks>
        /// <exception cref="ArgumentNullException">If buffer is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If the offset or count is negative
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If the offset + count excceds the size of the buffer
        /// </exception>
        /// <param name="buffer">Source of data</param>
        /// <param name="offset">Offset in the source</param>
        /// <param name="count">Number of bytes to send</param>
        ///
        public void TransmitAsync(byte[] buffer, int offset, int count)
        {
            // Arguments are checked before the connection state, so a bad call throws even while
            // the channel is disconnected, while a good call on a closed channel reports through
            // Eot instead of throwing.
            if (buffer == null) throw new ArgumentNullException("buffer");

            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset < 0");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count < 0");
            // offset and count have each been checked for a negative value, so this sum can only
            // overflow with values near int.MaxValue, for example 2,000,000,000 plus
            // 2,000,000,000.
            if (offset + count > buffer.Length)
                throw new ArgumentException("offset + count > buffer.Length");

            // A send on a closed channel is reported through the Eot event with Succeeded false,
            // on the caller's thread, and not as an exception.
            if (_tcpClient == null || _netStream == null)
            {
                ComChannelEotResultEventArgs eotResultEventArg = new ComChannelEotResultEventArgs(false, "Not Connected");
                OnEot(eotResultEventArg);
                return;
            }

            // Waiting for the previous write to complete keeps writes in order on the stream; this
            // blocks the calling thread until the earlier BeginWrite has finished. The field is
            // read once, since Close on the read callback's thread may set it to null.
            System.IAsyncResult arWriteAsync = _arWriteAsync;
            if (arWriteAsync != null)
            {
                arWriteAsync.AsyncWaitHandle.WaitOne();
            }

            // The buffer is handed to BeginWrite without being copied, so the caller must leave it
            // unchanged until Eot is raised.
            WriteAsync(buffer, offset, count);
        }

        /// <summary>
        /// (pubilc) Read RX data.
        /// </summary>
        /// <remarks>
        /// Read method used to read RX-Data, it will either return a byte[]
        /// containing the resceived data or null if no data has been received.
        /// It will can only return the same descrete data once that is when read is called
        /// data is cleared from the buffer (read buffer and/or RX-data buffer).
        /// </remarks>
        /// <returns>Byte array containing the read data</returns>
        public byte[] Read()
        {
            // Each byte is returned by only one call, and an empty array, not null, comes back
            // when nothing has arrived.
            return ReadRxData();
        }

        /// <summary>   
        /// (public) Clear read buffer.
        /// </summary>
        ///
        public void ClearReadBuffer()
        {
            // Clearing here drops any data received but not yet read, including bytes that arrive
            // at the same moment, because the buffer is emptied under the same lock.
            ClearRxData();
        }

        /// <summary>
        /// (public) Gets the Connect Error description.
        /// </summary>
        /// <value>Connect Error description</value>
        public string ConnectError
        {
            get { return _connectError; }
        }

        /// <summary>
        /// Event to indicate that an transmission was performed.
        /// </summary>
        public event System.EventHandler<ComChannelEotResultEventArgs> Eot;

        /// <summary>
        /// Event to indicate that data has been received.
        /// </summary>
        public event System.EventHandler<EventArgs> RxData;

        /// <summary>
        /// Event to indicate channel has been closed by remote station.
        /// </summary>
        public event System.EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;

        #endregion IComChannel Members

        #region Disposable Members

        /// <summary>
        /// (public) Relase all resources owned by this object.
        /// </summary>
        /// <remarks>
        /// Dispose method simply invoke Dispose with argument (disposing = true)
        /// </remarks>
        public void Dispose()
        {
            // There is no finalizer, so releasing the socket depends on the caller calling Dispose
            // or Close.
            Dispose(true);
        }

        /// <summary>
        /// (private) Relase unmanaged and managed resources (if any).
        /// </summary>
        /// <remarks>
        /// This method implements actual releasing resources.
        /// </remarks>
        /// <param name="disposing"> Take a value of true to release both managed
        /// and unmanaged resources or false to release only unmanaged resources</param>
        private void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated Close calls harmless, and Connect resets it so the
            // object can be used again after a reconnect.
            if (!_disposed & disposing)
            {
                // Clean private variables

                _arWriteAsync = null;

                if (_netStream != null)
                {
                    // The stream is closed before the client, so that any pending read completes
                    // with an ObjectDisposedException or IOException that NetStreamReadDone
                    // handles.
                    _netStream.Close();
                    _netStream = null;
                }

                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                }

                _disposed = true;
            }
        }

        #endregion Disposable Members

        #region Private Methods

        /// <summary>
        /// (public) Close connection and release all resoucess allocated.
        /// </summary>
        ///
        public void Close()
        {
            // Close is the only release path used inside this class, and it is also called from
            // the read callback on a thread-pool thread.
            Dispose(true);
        }

        /// <summary>
        /// (private) Accumulates received data.
        /// </summary>
        /// <param name="buffer">Byte array to read received data from</param>
        /// <param name="count">Number of bytes to read from the buffer</param>
        private void AddRxData(byte[] buffer, int count)
        {
            // AddRxData runs on the read-callback thread while Read and ClearReadBuffer run on the
            // caller's thread, so every access to _rxData goes through this lock.
            lock (_syncRxData)
            {
                // Only the first count bytes are copied because the receive buffer is reused by
                // the next BeginRead and may hold stale bytes beyond count.
                byte[] bData = new byte[count];
                System.Array.Copy(buffer, bData, count);
                _rxData.AddRange(bData);
            }
        }

        /// <summary>
        /// (pivate) Clear all received data. 
        /// </summary>
        private void ClearRxData()
        {
            lock (_syncRxData)
            {
                _rxData.Clear();
            }
        }

        /// <summary>
        /// (private) Read all received data as byte[] and clears the buffer.
        /// </summary>
        /// <returns>Byte array containing read data</returns>
        private byte[] ReadRxData()
        {
            byte[] rdData;

            lock (_syncRxData)
            {
                // The copy and the clear happen under one lock, so bytes that arrive between them
                // are neither lost nor returned twice.
                rdData = _rxData.ToArray();
                _rxData.Clear();
            }

            return rdData;
        }

        /// <summary>
        /// (private) Begin read operation completed delegate procedure (method).
        /// </summary>
        /// <param name="ar"><see cref="IAsyncResult"/> from the ending begin read operation</param>
        private void NetStreamReadDone(IAsyncResult ar)
        {
            try
            {
                // The stream is taken from AsyncState because _netStream may already have been set
                // to null by Close when this callback runs.
                NetworkStream netStream = (NetworkStream)ar.AsyncState;
                int nData = 0;

                try
                {
                    // Get the number of bytes read and actually Ends IO operation
                    nData = netStream.EndRead(ar);

                    // EndRead returns zero only when the peer has shut down its side of the
                    // connection, so the channel is closed and the event reports true.
                    if (nData == 0)
                    {
                        // Nothing read that means the remote station is disconnect from 
                        // the station or the connection is closed by either party.
                        Close();
                        OnClosedByRemoteStation(new ComChannelClosedEventArgs(true));
                    }
                    else
                    {
                        // Accumulates received data.
                        AddRxData(_rxBuffer, nData);
                        // RxData is raised on the thread-pool thread before the next read is
                        // started, so a slow handler delays further receiving.
                        OnRxData();

                        // Start A new begin read opertion
                        _netStream.BeginRead(_rxBuffer, 0, _rxBuffer.Length, NetStreamReadDone, _netStream);
                    }
                }
                catch (IOException)
                {
                    // The flag is captured before Close sets it: true means the local side had
                    // already closed the stream, so the failure came from our own Close rather
                    // than from the remote side.
                    bool bDisposed = _disposed;
                    Close();
                    // Invokes event ClosedByRemoteStation and indicate if the close is invoke by client or not
                    OnClosedByRemoteStation(new ComChannelClosedEventArgs(bDisposed));
                }
                catch (System.ObjectDisposedException)
                {
                }
                catch (System.Exception)
                {
                    // Any other failure, such as an exception from an RxData handler, leaves no
                    // read pending. Unless our own Close caused it, the channel is closed and
                    // reported, as for an IO error.
                    if (!_disposed)
                    {
                        Close();
                        OnClosedByRemoteStation(new ComChannelClosedEventArgs(false));
                    }
                }
            }
            catch (System.Exception)
            {
                // The inner catch blocks absorb the read path's exceptions; only one thrown by a
                // ClosedByRemoteStation handler reaches this rethrow.
                throw;
            }
        }

        /// <summary>
        /// (private) Begin an asynchoronus write operation.
        /// </summary>
        /// <param name="buffer">Byte Array hold data to be transmitted</param>
        /// <param name="offset">Represent offset within the buffer to start transmitting the data</param>
        /// <param name="count">Number of bytes to transmit from the buffer</param>
        private void WriteAsync(byte[] buffer, int offset, int count)
        {
            // A failure to start the write is reported through Eot, just as a failure to complete
            // it is, so the caller has one place to handle send results.
            try
            {
                // Begin asynchorus write
                _arWriteAsync = _netStream.BeginWrite(buffer, offset, count, NetStreamWriteDone, _netStream);
            }
            catch (System.Exception e)
            {
                ComChannelEotResultEventArgs eotResultEventArg = new ComChannelEotResultEventArgs(false, e.Message);
                OnEot(eotResultEventArg);
            }
        }

        /// <summary>
        /// (private) Begin write operation completed delegate procedure (method).
        /// </summary>
        /// <param name="ar"><see cref="IAsyncResult"/> from the ending begin write opertion</param>
        private void NetStreamWriteDone(IAsyncResult ar)
        {
            // The Eot event is raised on a thread-pool thread, so any UI handler must marshal its
            // work back to the UI thread.
            try
            {
                NetworkStream netStream = (NetworkStream)ar.AsyncState;

                ComChannelEotResultEventArgs eotResultEventArg;

                try
                {
                    // End Write Opertion
                    netStream.EndWrite(ar);
                    eotResultEventArg = new ComChannelEotResultEventArgs(true, "");
                }
                catch (IOException e)
                {
                    // Every failure is turned into a Succeeded false result that carries the
                    // exception text, so no exception escapes the callback thread.
                    eotResultEventArg = new ComChannelEotResultEventArgs(false, e.Message);
                }
                catch (System.ObjectDisposedException e)
                {
                    eotResultEventArg = new ComChannelEotResultEventArgs(false, e.Message);
                }
                catch (System.Exception e)
                {
                    eotResultEventArg = new ComChannelEotResultEventArgs(false, e.Message);
                }

                // Invoke EOT event
                OnEot(eotResultEventArg);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// (private) Invoke <see cref="Eot"/> event.
        /// </summary>
        /// <param name="e"><see cref="ComChannelEotResultEventArgs"/> holding request for this invokation of <see cref="Eot"/></param>
        private void OnEot(ComChannelEotResultEventArgs e)
        {
            // The handler is copied to a local first so that an unsubscribe on another thread
            // between the null check and the invoke cannot cause a NullReferenceException.
            if (e == null) throw new System.ArgumentNullException("e");

            // Invoke Eot event
            Eot?.Invoke(this, e);
        }

        /// <summary>
        /// (private) Invoke <see cref="RxData"/> event.
        /// </summary>
        private void OnRxData()
        {
            // Invoke RxData event
            RxData?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// (private) Invoke <see cref="ClosedByRemoteStation"/> event.
        /// </summary>
        /// <param name="e"><see cref="ComChannelClosedEventArgs"/> holding request for this invokation of <see cref="ClosedByRemoteStation"/> </param>
        private void OnClosedByRemoteStation(ComChannelClosedEventArgs e)
        {
            // A null argument is treated as a programming error here, not as a condition that can
            // come from the network.
            if (e == null) throw new System.ArgumentNullException("e");

            // Invoke ClosedByRemoteStation event
            ClosedByRemoteStation?.Invoke(this, e);
        }

        #endregion
    }
}
