/*
 * Finds devices with two UDP broadcast scans, one for List Identity and one for the TORRELIO
 * module scan, and keeps them in a list with one item per IP address. Each List Identity answer
 * starts a TCP read of that device's network settings, which fills in the item. Configure and the
 * test transmission run on worker threads. All three scanner, sequence and test callbacks reach
 * the list and the events only through Update, Raise and Post. Scan counts its two scanners down
 * in _scansRunning and merges their errors into _scanResult, so ScanFinished is raised once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using EthernetIP.Communication.Scanner;
using EthernetIPTool.Components;
using EthernetIPTool.EthernetIP.Communication.TCP;
using EthernetIPTool.EthernetIP.EIP;
using EthernetIPTool.EthernetIP.EIP.Objects.TCPIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.TORRELIO;
using EthernetIPTool.EthernetIP.UCMMSequence;

namespace EthernetIPTool.ViewModel
{
    /// <summary>
    /// View model of the main window; it starts every job. List changes and events are posted to
    /// the synchronization context of the thread that created it, or run inline under a lock
    /// where there is none.
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken at construction. It is null on a thread without a context, and Post then runs
        /// actions inline under _sync.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _sync = new object();
        /// <summary>
        /// Gives the sort order of the list; Insert compares items with it.
        /// </summary>
        private readonly DeviceIPComp _ipComp = new DeviceIPComp();
        private DeviceDataItem _selectedDevice;
        /// <summary>
        /// The result of the current scan pair. The finish handlers of both scanners write into it
        /// while holding a lock on this object.
        /// </summary>
        private UdpScanFinishedEventArgs _scanResult;
        /// <summary>
        /// Set to 2 by Scan and decremented once per finished scanner; ScanFinished is raised when
        /// it reaches 0.
        /// </summary>
        private int _scansRunning;

        public MainViewModel()
        {
            Devices = new ObservableCollection<DeviceDataItem>();
        }

        public ObservableCollection<DeviceDataItem> Devices { get; private set; }

        public DeviceDataItem SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (value != _selectedDevice)
                {
                    _selectedDevice = value;
                    this.RaisePropertyChanged("SelectedDevice");
                }
            }
        }

        /// <summary>
        /// Both scans finished; the errors of both are in the one result.
        /// </summary>
        public event EventHandler<UdpScanFinishedEventArgs> ScanFinished;
        public event EventHandler<TORRELIOConfigResponseEventArgs> TORRELIOConfigResponse;
        public event EventHandler<TORRELIOConfigFinishedEventArgs> TORRELIOConfigFinished;
        public event EventHandler<UCMMComResult> ConfigureFinished;
        public event EventHandler<UCMMComResult> ReadSettingsFailed;
        public event EventHandler<AsyncCompletedEventArgs> TestTransmissionFinished;

        public void Scan()
        {
            // Cleared through Post like every other list change, so with a context the clear runs
            // later on the context's thread.
            Post(() => Devices.Clear());
            // Starts as Success; only a failed scan overwrites Result and adds its messages.
            _scanResult = new UdpScanFinishedEventArgs(UdpScanResult.Success);
            // Set before either scanner starts, because a scanner may finish and decrement at
            // once.
            _scansRunning = 2;
            MemoryStream listIdRequest = new MemoryStream();
            new ListIdentityRequestPacket().Serialize(listIdRequest);
            // The first port is where replies are received, the second is the destination of the
            // broadcast.
            StartScanner((int)NetworkPorts.ListIdScanRxPort, (int)EIPPorts.ExpMsgUDPPort, listIdRequest.ToArray(),
                new ListIdResponseParser(), HandleListIdResponse, HandleScanFinished);
            StartScanner((int)NetworkPorts.TORRELIOScanRxPort, (int)TORRELIOScanPorts.UDPPort, TORRELIOTokens.ScanRequestBytes(),
                new TORRELIOScanResponseParser(), HandleTORRELIOScanResponse, HandleScanFinished);
        }

        /// <summary>
        /// A module that answered the TORRELIO scan gets the configure message, any other device
        /// the TCP/IP Interface attributes over explicit messaging.
        /// </summary>
        public void Configure(DeviceDataItem item, TORRELIOConfiguration config)
        {
            // Kept as the list key: after a reconfiguration the device may answer at a different
            // address.
            string ipAddr = item.DeviceData.IpAddr;
            if (item.DeviceData.IsTORRELIO)
            {
                MemoryStream message = new MemoryStream();
                config.Serialize(message);
                // The configure message goes out through the same UDP broadcast as the scan. The
                // finished handler raises TORRELIOConfigFinished with the MAC and the broadcast
                // result, whether or not a module replied.
                StartScanner((int)NetworkPorts.TORRELIOScanRxPort, (int)TORRELIOScanPorts.UDPPort, message.ToArray(),
                    new TORRELIOConfigResponseParser(),
                    (sender, e) =>
                    {
                        TORRELIOConfigResponseEventArgs r = (TORRELIOConfigResponseEventArgs)e;
                        // Other modules may answer the broadcast, so only replies for this
                        // configuration's MAC are passed on; letter case is ignored.
                        if (string.Equals(r.MacAddr, config.MacAddr, StringComparison.OrdinalIgnoreCase))
                        {
                            // The parser reuses its args object, so the reply is copied.
                            Raise(TORRELIOConfigResponse, new TORRELIOConfigResponseEventArgs
                            {
                                IpAddr = r.IpAddr, MacAddr = r.MacAddr, ConfigResult = r.ConfigResult, ErrUnknown = r.ErrUnknown
                            });
                        }
                    },
                    (sender, e) => Raise(TORRELIOConfigFinished, new TORRELIOConfigFinishedEventArgs { MacAddr = config.MacAddr, UdpBroadcastResult = e }));
                // Ends here, so a module never gets explicit messaging.
                return;
            }

            // DHCP selects DhcpIfConfig and anything else selects StoredIfConfg. The address
            // fields are sent in both cases, and the domain name is always empty.
            NetworkConfig netConfig = new NetworkConfig
            {
                StartupConfiguration = (config.DhcpEnabled ? TCPStartupConfig.DhcpIfConfig : TCPStartupConfig.StoredIfConfg),
                HostName = config.HostName,
                IpAddr = config.IpAddr,
                NetMask = config.SubnetMask,
                GatewayIP = config.Gateway,
                NameServerIP = config.NameServer,
                NameServer2IP = config.NameServer2,
                DomainName = ""
            };
            // Only a successful set is followed by a read, which refreshes the list item from the
            // device.
            RunSequence(new SetNetConfigSequ { NetConfig = netConfig }, ipAddr, result =>
            {
                Raise(ConfigureFinished, result);
                if (result.ResultCode == UCMMComResultCode.OK)
                {
                    ReadSettings(ipAddr, (config.DhcpEnabled ? ipAddr : config.IpAddr));
                }
            });
        }

        /// <summary>
        /// Runs the test data transmission on a background thread.
        /// </summary>
        public void TestTransmission(DeviceDataItem item)
        {
            // The transmission gets the item's DeviceData object as it is when the test starts.
            TestDataTransmission transmission = new TestDataTransmission { DeviceData = item.DeviceData };
            // Any exception from Start becomes the Error of the event; Cancelled is always false,
            // and UserState carries the item back to the handler.
            Thread thread = new Thread(() =>
            {
                Exception error = null;
                try
                {
                    transmission.Start();
                }
                catch (Exception e)
                {
                    error = e;
                }
                Raise(TestTransmissionFinished, new AsyncCompletedEventArgs(error, false, item));
            });
            // A background thread does not keep the process alive when the program exits.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Reads the TCP/IP Interface and Ethernet Link objects of the device at ipAddr into the
        /// list item found under key.
        /// </summary>
        public void ReadSettings(string key, string ipAddr)
        {
            // Kept in a local so its TcpIpObject and EthLinkObject can be read in the finish
            // callback.
            ReadNetConfigSequ sequ = new ReadNetConfigSequ();
            RunSequence(sequ, ipAddr, result =>
            {
                // A failed read leaves the list item as it was.
                if (result.ResultCode != UCMMComResultCode.OK)
                {
                    Raise(ReadSettingsFailed, result);
                    return;
                }
                IfConfigInfo ifConfig = sequ.TcpIpObject.InterfaceConfiguration;
                // Update works on a clone. If the address read back differs from key, the item is
                // moved to its new place in the order.
                Update(key, data =>
                {
                    data.IpAddr = ToIpAddress(ifConfig.IpAddress);
                    data.SubnetMask = ToIpAddress(ifConfig.NetworkMask);
                    data.Gateway = ToIpAddress(ifConfig.GatewayAddress);
                    data.NameServer = ToIpAddress(ifConfig.NameServer);
                    data.NameServer2 = ToIpAddress(ifConfig.NameServer2);
                    data.HostName = sequ.TcpIpObject.HostName;
                    // Any startup configuration other than DHCP reads as false.
                    data.DHCPEnabled = (sequ.TcpIpObject.ConfigurationControl.StartupConfiguration == TCPStartupConfig.DhcpIfConfig);
                    // Gives hex pairs joined by hyphens, e.g. bytes 00 1D 9C become "00-1D-9C".
                    data.MacAddr = BitConverter.ToString(sequ.EthLinkObject.MacAddr);
                    return data;
                });
            });
        }

        private void HandleListIdResponse(object sender, UdpResponseEventArgs e)
        {
            string ipAddr = e.IpAddr;
            // Only the first identity item of the reply is used.
            string productName = ((ListIdResponseEventArgs)e).IdItems[0].ProductName;
            // Runs on the scanner's thread; Update posts the change, so the item exists by the
            // time the read below reports back through Update.
            Update(ipAddr, data =>
            {
                data.ProductName = productName;
                return data;
            });
            // Each answering device gets its own TCP read, both keyed and addressed by the reply
            // address.
            ReadSettings(ipAddr, ipAddr);
        }

        private void HandleTORRELIOScanResponse(object sender, UdpResponseEventArgs e)
        {
            // The parser reuses its args object, so the values are copied before the update is
            // posted.
            TORRELIOScanResponseEventArgs r = (TORRELIOScanResponseEventArgs)e;
            DeviceData module = new DeviceData
            {
                IpAddr = r.IpAddr,
                SubnetMask = r.SubnetMask,
                Gateway = r.Gateway,
                NameServer = r.NameServer,
                NameServer2 = r.NameServer2,
                HostName = r.HostName,
                MacAddr = r.MacAddr,
                DHCPEnabled = r.DHCPEnabled,
                PasswordEnabled = r.PasswordEnabled,
                ProductName = r.DeviceType,
                IsTORRELIO = true
            };
            // The change ignores the existing data and returns the scanned module whole. A row
            // already at that address loses its earlier values and becomes a TORRELIO row.
            Update(module.IpAddr, data => module);
        }

        private void HandleScanFinished(object sender, UdpScanFinishedEventArgs e)
        {
            // Both scanners may finish at the same time on their own threads, so the merge into
            // the shared result is locked.
            lock (_scanResult)
            {
                if (e.Result != UdpScanResult.Success)
                {
                    _scanResult.Result = e.Result;
                    _scanResult.ErrMessage.AddRange(e.ErrMessage);
                }
            }
            // Interlocked makes sure exactly one of the two handlers sees 0 and raises the event.
            if (Interlocked.Decrement(ref _scansRunning) == 0)
            {
                Raise(ScanFinished, _scanResult);
            }
        }

        private void StartScanner(int rxPort, int txPort, byte[] request, IUdpResponseParser parser,
            EventHandler<UdpResponseEventArgs> response, EventHandler<UdpScanFinishedEventArgs> finished)
        {
            // Each call builds its own scanner bound to rxPort. The handlers are attached before
            // StartRequest so no reply is missed.
            UdpScanner scanner = new UdpScanner(rxPort, txPort) { BroadcastRequest = request, ResponseParser = parser };
            scanner.Response += response;
            scanner.ScanFinished += finished;
            scanner.StartRequest();
        }

        /// <summary>
        /// Connects to ipAddr and runs the sequence there; a failed connect is handed on as a
        /// result, like any other. The result's message starts with the address.
        /// </summary>
        private void RunSequence(UCMMCom sequ, string ipAddr, Action<UCMMComResult> finished)
        {
            // Connecting and the sequence run off the calling thread, so finished is called on a
            // worker thread; callers report only through Raise and Update.
            ThreadPool.QueueUserWorkItem(state =>
            {
                TCPCom tcpCom = new TCPCom { HostName = ipAddr, Port = (int)EIPPorts.ExpMsgTCPPort };
                if (!tcpCom.Connect())
                {
                    // After a failed connect the sequence is never started, and its result is
                    // built from the connect error instead.
                    finished(new UCMMComResult(UCMMComResultCode.TransmissionErr, ipAddr + ": " + tcpCom.ConnectError));
                    return;
                }
                sequ.TcpCom = tcpCom;
                sequ.Finished += (sender, e) =>
                {
                    tcpCom.Disconnect();
                    sequ.Dispose();
                    finished(new UCMMComResult(sequ.Result.ResultCode, ipAddr + ": " + sequ.Result.Message));
                };
                sequ.StartCommunication();
            });
        }

        /// <summary>
        /// Changes a copy of the values of the item with the address key, or of a new item, and
        /// keeps one item per address in DeviceIPComp order.
        /// </summary>
        private void Update(string key, Func<DeviceData, DeviceData> change)
        {
            Post(() =>
            {
                // Matches the stored address string exactly and takes the first match.
                DeviceDataItem item = Devices.FirstOrDefault(d => d.DeviceData.IpAddr == key);
                // The change gets a copy, so the item's current DeviceData is never edited in
                // place. A new item starts with only IpAddr set to key.
                DeviceData data = change(item != null ? item.DeviceData.Clone() : new DeviceData { IpAddr = key });
                if (item == null)
                {
                    Insert(new DeviceDataItem(data));
                }
                else
                {
                    // Setting a new object raises PropertyChanged, so the row refreshes.
                    item.DeviceData = data;
                    // When the change altered the address, the item is removed and inserted again
                    // to keep the order.
                    if (data.IpAddr != key)
                    {
                        Devices.Remove(item);
                        Insert(item);
                    }
                }
            });
        }

        private void Insert(DeviceDataItem item)
        {
            int index = 0;
            // Walks to the first item that compares greater, so an item goes after its equals.
            // Example: with comparisons of less, equal and greater, the index stops at 2.
            while (index < Devices.Count && _ipComp.Compare(Devices[index], item) <= 0)
            {
                index++;
            }
            Devices.Insert(index, item);
        }

        /// <summary>
        /// The delegate passed in is what gets called when the post runs.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            Post(() =>
            {
                if (handler != null)
                {
                    handler(this, e);
                }
            });
        }

        private void Post(Action action)
        {
            if (_context != null)
            {
                _context.Post(state => action(), null);
                return;
            }
            // Without a context, actions from concurrent worker threads are serialized by the
            // lock, and handlers run on those threads.
            lock (_sync)
            {
                action();
            }
        }

        /// <summary>
        /// The objects hold addresses as numbers with the first octet highest.
        /// </summary>
        private static string ToIpAddress(uint address)
        {
            return new IPAddress(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)address))).ToString();
        }
    }
}
