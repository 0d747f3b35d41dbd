/*
 * Discovers devices by broadcasting a fixed UDP request from every IPv4 address of each
 * operational network interface and handing each reply to a pluggable parser. StartRequest
 * launches a single background worker. That worker calls DoRequest for each local address to send,
 * wait and drain replies, and raises Response for every reply the parser accepts. It raises
 * ScanFinished once all addresses are done. Because the worker reads the configuration properties
 * without locking, their setters refuse changes while it runs. StopRequest signals a shared event
 * that the worker polls between steps, then joins it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace EthernetIP.Communication.Scanner
{
    /// <summary>
    /// UDP Scanner to search Opener
    /// </summary>
    internal class UdpScanner
    {
        /// <summary>
        /// Local port that every request socket is bound to, so replies must be addressed to it.
        /// </summary>
        private int _rxPort;                        // Listening Port
        private int _txPort;                        // Sending Port
        private Thread _doRequestThread;        // Thread for doing the repeated request
        private int _requestRetry;                 // Repeat Scan Times
        private int _requestWait;                  // Each ReceiveWait Time
        private int _requestWaitCount;         // Each Scan Receive Wait Times
        /// <summary>
        /// Signalled by StopRequest and polled with a zero timeout by the worker; being auto-reset,
        /// a successful poll also clears it.
        /// </summary>
        private AutoResetEvent _abortEvent = new AutoResetEvent(false);             // Stop Event
        private byte[] _broadcastRequest = new byte[0];
        private bool _multiIpAddr;
        private IUdpResponseParser _responseParser;

        /// <summary>
        /// Initializes a new instance of the UdpScanner class.
        /// </summary>
        /// <param name="rxPort">Listening Port</param>
        /// <param name="txPort">Sending Port</param>
        public UdpScanner( int rxPort, int txPort )
        {
            if (rxPort <= 0 || txPort <= 0)
                throw new ArgumentOutOfRangeException();

            // Defaults are one broadcast per local address followed by two 2000 ms waits, so each
            // address takes about 4 seconds, and every IPv4 address of an interface is scanned.
            RequestRetry = 1;
            RequestWait = 2000;
            RequestWaitCount = 2;
            MultiIpAddr = true;
            _rxPort = rxPort;
            _txPort = txPort;
        }

        #region        Public Properties
        /// <summary>
        /// A property to Set and Get Request Retry Value
        /// </summary>
        public int RequestRetry
        {
            get
            {
                return _requestRetry;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("Retry");

                // Changes are refused while the worker thread is alive because it reads these
                // settings mid-scan without synchronization.
                if (this._doRequestThread != null && this._doRequestThread.IsAlive)
                    throw new InvalidOperationException("Retry");

                _requestRetry = value;
            }
        }

        /// <summary>
        /// a Property to Set and Get the Request Wait Time
        /// </summary>
        public int RequestWait
        {
            get
            {
                return  _requestWait;
            }
            set
            {
                // Zero is allowed and turns each wait into Thread.Sleep(0), so only replies
                // already queued get collected.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("RequestWait");
                if (this._doRequestThread != null && this._doRequestThread.IsAlive)
                    throw new InvalidOperationException("RequestWait");
                _requestWait = value;
            }
        }
        /// <summary>
        /// A Property to Set and Get the Request Receive Wait Count Value
        /// </summary>
        public int RequestWaitCount
        {
            get
            {
                return _requestWaitCount;
            }
            set
            {
                // At least one wait is required, otherwise replies to a broadcast would never be
                // read.
                if (value < 1)
                    throw new ArgumentOutOfRangeException("RequestWaitCount");

                if (this._doRequestThread != null && this._doRequestThread.IsAlive)
                    throw new InvalidOperationException("RequestWaitCount");

                _requestWaitCount = value;
            }
        }
        /// <summary>
        /// A Property to Set and Get the Multi IP Address Scan Option
        /// </summary>
        public bool MultiIpAddr
        {
            get
            {
                return _multiIpAddr;
            }
            // When false, only the first IPv4 address of each interface is scanned; other
            // interfaces are still visited.
            set
            {
                if (this._doRequestThread != null && this._doRequestThread.IsAlive)
                    throw new InvalidOperationException("MultiIpAddr");

                _multiIpAddr = value;
            }
        }
		
        /// <summary>
        /// Get or Set the Broadcast Request
        /// </summary>
		public byte[] BroadcastRequest
		{
			get
			{
				return this._broadcastRequest;
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException( "BroadcastRequest" );
				
				if( this._doRequestThread != null && this._doRequestThread.IsAlive )
					throw new InvalidOperationException("BroadcastRequest");
				
				this._broadcastRequest = value;
			}
		}
		
        /// <summary>
        /// Get or Set the Response Parser
        /// </summary>
		public IUdpResponseParser ResponseParser
		{
			get
			{
				return this._responseParser;
			}
			set
			{
				// A parser is mandatory because HandleResponse calls it for every received
				// datagram.
				if( value == null )
					throw new ArgumentNullException( "ResponseParser" );
				
				if( this._doRequestThread != null && this._doRequestThread.IsAlive )
					throw new InvalidOperationException("ResponseParser");
				
				this._responseParser = value;
			}
		}

        #endregion

        #region        Public Events
        /// <summary>
        /// Goes off when UdpReceived is Set
        /// </summary>
        public event EventHandler<UdpResponseEventArgs> Response;

        /// <summary>
        /// Event handler for Response
        /// </summary>
        /// <param name="e"></param>
        private void OnResponse(UdpResponseEventArgs e)
        {
            // Raised on the scan thread, not on the thread that called StartRequest.
            if (Response != null)
                Response(this, e);
        }

        /// <summary>
        /// Goes of When Request Finished
        /// </summary>
        public event EventHandler<UdpScanFinishedEventArgs> ScanFinished;

        /// <summary>
        /// Event handler when  Request Finished
        /// </summary>
        /// <param name="e"></param>
        private void OnRequestDevFinished(UdpScanFinishedEventArgs e)
        {
            if (ScanFinished != null)
            {
                // Also raised on the scan thread, and only when the scan ran to completion; a
                // stopped scan never reports.
                ScanFinished(this, e); 
            }
        }
        #endregion

        #region        Public Methods
        /// <summary>
        /// Stop Broadcast Request
        /// </summary>
        public void StopRequest()
        {
            if (_doRequestThread != null)
            {
                // Join blocks until the worker next polls the event, which can take up to one
                // RequestWait interval. For that reason this must not be called from the Response
                // or ScanFinished handlers, which run on that thread.
                _abortEvent.Set();
                _doRequestThread.Join();
                _doRequestThread = null;
            }
        }
        /// <summary>
        /// Start Broadcast Request
        /// </summary>
        public void StartRequest()
        {
            if( this._broadcastRequest == null )
				throw new ArgumentNullException("BroadcastRequest");
            // The parser has no default, so it must be assigned before starting.
            if( this._responseParser == null )
				throw new ArgumentNullException("ResponseParser");
			// Any running scan is stopped first, so at most one worker exists.
			this.StopRequest();
            // Clears a signal left by StopRequest when the previous worker had already exited
            // without consuming it.
            _abortEvent.Reset();

            _doRequestThread = new Thread( new ThreadStart( this.DoRequestThread ) );
            // A background thread does not keep the process alive if the application exits
            // mid-scan.
            _doRequestThread.IsBackground = true;
            _doRequestThread.Start();
        }
        #endregion

        #region        Private Methods
        /// <summary>
        /// Do Request Thread Function
        /// </summary>
        private void DoRequestThread()
        {
            // Result starts as Success and turns to Error on the first socket failure, but the
            // scan carries on with the remaining addresses.
            UdpScanFinishedEventArgs e = new UdpScanFinishedEventArgs(UdpScanResult.Success);
			foreach( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() )
			{
				if( _abortEvent.WaitOne( 0 ) )
					return;
				
				if( ni.OperationalStatus == OperationalStatus.Up )
				{
					foreach( UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses )
					{
						if( _abortEvent.WaitOne( 0 ) )
							return;
						
						if( ip.Address.AddressFamily == AddressFamily.InterNetwork )
						{
							try
							{
								// False means a stop was requested during DoRequest; returning
								// here skips ScanFinished.
								if( !this.DoRequest( ip.Address ) )
									return;
								
								// Leaves only this interface's address loop; later interfaces are
								// still scanned.
								if( !this.MultiIpAddr )
									break;
								
							}
							catch( SocketException ex )
							{
								// A socket failure, such as the receive port already being bound
								// on this address, is recorded with the address and error code
								// instead of ending the scan.
								e.Result = UdpScanResult.Error;
                                string errMsg = string.Format("IP {0}\r\nError {1}\r\n{2}\r\n", ip.Address.ToString(), ex.ErrorCode, ex.Message);
								e.ErrMessage.Add( errMsg );
							}
						}
					}
				}
			}
            OnRequestDevFinished(e);
        }

        private bool DoRequest( IPAddress localIp )
        {
            int scanCnt = 0, rxTryCnt = 0;
            byte[] xBytes = BroadcastRequest;
            // Binding to the local address makes the broadcast leave through that interface, with
            // replies arriving on the receive port.
            using (UdpClient udpXc = new UdpClient( new IPEndPoint( localIp, _rxPort )))
            {
                IPEndPoint initEp = new IPEndPoint(IPAddress.Broadcast, _txPort);
                IPEndPoint remoteEp = new IPEndPoint(IPAddress.Any, 0);
                while (scanCnt < RequestRetry)
                {
                    if( _abortEvent.WaitOne( 0 ) )
                        return false;

                    ++scanCnt;
                    // Each retry resends the whole request; RequestRetry 2 with RequestWaitCount 3
                    // gives two sends and six waits in total.
                    udpXc.Send(xBytes, xBytes.Length, initEp);

                    rxTryCnt = 0;
                    while (rxTryCnt < RequestWaitCount)
                    {
                        // Receive ListIdentity:Respons
                        Thread.Sleep(RequestWait);

                        ++rxTryCnt;

                        if( _abortEvent.WaitOne( 0 ) )
                            return false;

                        // After each wait every queued datagram is drained, so replies from
                        // several devices are handled in one pass.
                        while (udpXc.Available > 0)
                        {
                            byte[] xBytesRx = udpXc.Receive(ref remoteEp);
                            HandleResponse(xBytesRx, remoteEp);
                        }
                    }
                }
			    return true;
            }
        }

        /// <summary>
        /// The sender's address is given to the parser before parsing, and the arguments raised are
        /// whatever the parser exposes as Response after a successful Parse.
        /// </summary>
        private void HandleResponse(byte[] rxBytes, IPEndPoint remoteIpEndPoint)
        {
            ResponseParser.IpAddr = remoteIpEndPoint.Address.ToString();
            if (ResponseParser.Parse(rxBytes))
            {
                UdpResponseEventArgs e = ResponseParser.Response;
                OnResponse(e);
            }
        }
        #endregion
    }
}
