using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using EthernetIP.Communication.Scanner;
using EthernetIPTool.EthernetIP;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.Communication.TCP;
using EthernetIPTool.EthernetIP.EIP;
using EthernetIPTool.EthernetIP.TORRELIO;
using EthernetIPTool.EthernetIP.UCMMSequence;
using EthernetIPTool.ViewModel;
using Xunit;

namespace EthernetIPTool.Tests
{
    /// <summary>
    /// One test a job, through MainViewModel against the device stand-in. The view model posts
    /// to a context that the test thread pumps, as the window's dispatcher does.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly Device _adapter = new Device { IpAddr = "127.0.0.12", MacAddr = "02-00-00-00-00-12", HostName = "adapter12", ProductName = "Adapter A" };
        private readonly Device _adapter2 = new Device { IpAddr = "127.0.0.3", MacAddr = "02-00-00-00-00-03", HostName = "adapter3", ProductName = "Adapter B", DhcpEnabled = true };
        private readonly Device _module = new Device { IpAddr = "127.0.0.7", MacAddr = "02-00-00-00-00-07", HostName = "module7", ProductName = "IO16", IsModule = true, Password = "secret" };
        private readonly StandIn _standIn;
        private readonly PumpContext _context = new PumpContext();
        private readonly MainViewModel _vm;

        public JobTests()
        {
            _standIn = new StandIn(_adapter, _adapter2, _module);
            SynchronizationContext.SetSynchronizationContext(_context);
            _vm = new MainViewModel();
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }

        private class PumpContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }

            public void PumpUntil(Func<bool> done, int timeoutMs = 30000)
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!done())
                {
                    Action action;
                    if (_queue.TryTake(out action, 100))
                    {
                        action();
                    }
                    Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                }
            }
        }

        private DeviceDataItem Item(string ipAddr)
        {
            return _vm.Devices.FirstOrDefault(d => d.DeviceData.IpAddr == ipAddr);
        }

        private void ScanAndRead()
        {
            bool finished = false;
            _vm.ScanFinished += (s, e) => finished = (e.Result == UdpScanResult.Success);
            _vm.Scan();
            _context.PumpUntil(() => finished && _vm.Devices.Count == 3 && _vm.Devices.All(d => d.DeviceData.MacAddr != ""));
        }

        [Fact]
        public void ScanListsBothKindsSortedAndReadsTheSettings()
        {
            ScanAndRead();
            Assert.Equal(new[] { "127.0.0.3", "127.0.0.7", "127.0.0.12" }, _vm.Devices.Select(d => d.DeviceData.IpAddr));
            DeviceData adapter = Item("127.0.0.12").DeviceData;
            Assert.Equal(("adapter12", "255.0.0.0", "02-00-00-00-00-12", false, "Adapter A", false),
                (adapter.HostName, adapter.SubnetMask, adapter.MacAddr, adapter.DHCPEnabled, adapter.ProductName, adapter.IsTORRELIO));
            Assert.True(Item("127.0.0.3").DeviceData.DHCPEnabled);
            DeviceData module = Item("127.0.0.7").DeviceData;
            Assert.Equal(("module7", "02-00-00-00-00-07", "IO16", true, true),
                (module.HostName, module.MacAddr, module.ProductName, module.IsTORRELIO, module.PasswordEnabled));
        }

        [Fact]
        public void ConfiguringAModuleNeedsItsPassword()
        {
            ScanAndRead();
            List<TORRELIOConfigResult> results = new List<TORRELIOConfigResult>();
            int finished = 0;
            _vm.TORRELIOConfigResponse += (s, e) => results.Add(e.ConfigResult);
            _vm.TORRELIOConfigFinished += (s, e) => finished += (e.MacAddr == _module.MacAddr ? 1 : 0);
            TORRELIOConfiguration config = new TORRELIOConfiguration
            {
                MacAddr = _module.MacAddr, IpAddr = "127.0.0.8", SubnetMask = "255.255.0.0", Gateway = "127.0.0.1",
                HostName = "renamed", NameServer = "127.0.0.1", NameServer2 = "0.0.0.0", Password = "wrong"
            };

            _vm.Configure(Item("127.0.0.7"), config);
            _context.PumpUntil(() => finished == 1);
            Assert.Equal(new[] { TORRELIOConfigResult.InvalidPassword }, results);
            Assert.Equal("127.0.0.7", _module.IpAddr);

            config.Password = "secret";
            _vm.Configure(Item("127.0.0.7"), config);
            _context.PumpUntil(() => finished == 2);
            Assert.Equal(TORRELIOConfigResult.Success, results.Last());
            Assert.Equal(("127.0.0.8", "255.255.0.0", "renamed"), (_module.IpAddr, _module.SubnetMask, _module.HostName));
        }

        [Fact]
        public void ConfiguringAnEtherNetIPDeviceWritesAndRereadsItsSettings()
        {
            ScanAndRead();
            List<UCMMComResult> results = new List<UCMMComResult>();
            _vm.ConfigureFinished += (s, e) => results.Add(e);
            TORRELIOConfiguration config = new TORRELIOConfiguration
            {
                MacAddr = _adapter.MacAddr, IpAddr = "127.0.0.20", SubnetMask = "255.255.255.0", Gateway = "127.0.0.1",
                HostName = "moved", NameServer = "127.0.0.1", NameServer2 = "127.0.0.2"
            };

            _vm.Configure(Item("127.0.0.12"), config);
            _context.PumpUntil(() => Item("127.0.0.20") != null);
            Assert.Equal(UCMMComResultCode.OK, results.Single().ResultCode);
            Assert.Null(Item("127.0.0.12"));
            Assert.Equal(("moved", "255.255.255.0", "127.0.0.2"), (Item("127.0.0.20").DeviceData.HostName, Item("127.0.0.20").DeviceData.SubnetMask, Item("127.0.0.20").DeviceData.NameServer2));
            Assert.Equal("127.0.0.20", _vm.Devices.Last().DeviceData.IpAddr);

            // with DHCP the address step is skipped
            config.DhcpEnabled = true;
            config.IpAddr = "127.0.0.30";
            config.HostName = "dhcp";
            _vm.Configure(Item("127.0.0.20"), config);
            _context.PumpUntil(() => Item("127.0.0.20").DeviceData.DHCPEnabled);
            Assert.Equal(UCMMComResultCode.OK, results.Last().ResultCode);
            Assert.Equal(("127.0.0.20", true, "dhcp"), (_adapter.IpAddr, _adapter.DhcpEnabled, _adapter.HostName));
        }

        [Fact]
        public void ReadingWhereNoDeviceAnswersReportsTheError()
        {
            UCMMComResult failure = null;
            _vm.ReadSettingsFailed += (s, e) => failure = e;
            _vm.ReadSettings("127.0.0.99", "127.0.0.99");
            _context.PumpUntil(() => failure != null);
            Assert.Equal(UCMMComResultCode.ToutErr, failure.ResultCode);
            Assert.StartsWith("127.0.0.99", failure.Message);
            Assert.Empty(_vm.Devices);
        }

        private GeneralObjectSequ RunSequence(string ipAddr, params GeneralObjectRequest[] requests)
        {
            TCPCom tcpCom = new TCPCom { HostName = ipAddr, Port = (int)EIPPorts.ExpMsgTCPPort };
            Assert.True(tcpCom.Connect());
            GeneralObjectSequ sequ = new GeneralObjectSequ { TcpCom = tcpCom };
            foreach (GeneralObjectRequest request in requests)
            {
                sequ.AddObjectRequest(request);
            }
            ManualResetEvent finished = new ManualResetEvent(false);
            sequ.Finished += (s, e) => finished.Set();
            sequ.StartCommunication();
            Assert.True(finished.WaitOne(10000));
            tcpCom.Disconnect();
            return sequ;
        }

        [Fact]
        public void AnObjectRequestSeriesGivesAReplyPerRequest()
        {
            GeneralObjectSequ sequ = RunSequence("127.0.0.3",
                new GeneralObjectRequest(CIPClassCode.TCPIPInterface, CIPServiceCode.GetAttributeSingle, 1, 6),
                new GeneralObjectRequest(CIPClassCode.EthernetLink, CIPServiceCode.GetAttributeSingle, 1, 99),
                new GeneralObjectRequest(CIPClassCode.EthernetLink, CIPServiceCode.GetAttributeSingle, 1, 3));
            Assert.Equal(UCMMComResultCode.OK, sequ.Result.ResultCode);
            Assert.Equal(3, sequ.Reply.Count);
            Assert.Equal(new byte[] { 8, 0 }.Concat(System.Text.Encoding.ASCII.GetBytes("adapter3")), sequ.Reply[0].MRResponseData);
            Assert.Null(sequ.Reply[1].MRResponseData);
            Assert.Equal(99, sequ.Reply[1].AttributeID);
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 3 }, sequ.Reply[2].MRResponseData);

            // a channel whose RxData handler throws is closed and reported, not left deaf
            TCPCom tcpCom = new TCPCom { HostName = "127.0.0.3", Port = (int)EIPPorts.ExpMsgTCPPort };
            ManualResetEvent closed = new ManualResetEvent(false);
            tcpCom.RxData += (s, e) => { throw new InvalidOperationException(); };
            tcpCom.ClosedByRemoteStation += (s, e) => closed.Set();
            Assert.True(tcpCom.Connect());
            byte[] register = new TcpIpIfRequest().GetTcpIpIf().ToArray();
            tcpCom.TransmitAsync(register, 0, register.Length);
            Assert.True(closed.WaitOne(5000));
            Assert.False(tcpCom.IsConnected);
        }

        [Fact]
        public void TestTransmissionLeavesTheLastOutputInTheAssemblyEachRun()
        {
            DeviceDataItem item = new DeviceDataItem(new DeviceData { IpAddr = "127.0.0.12" });
            TestDataTransmission again = new TestDataTransmission { DeviceData = item.DeviceData };
            for (int run = 0; run < 3; run++)
            {
                _adapter.AssemblyData = new byte[6];
                if (run == 0)
                {
                    List<AsyncCompletedEventArgs> completed = new List<AsyncCompletedEventArgs>();
                    _vm.TestTransmissionFinished += (s, e) => completed.Add(e);
                    _vm.TestTransmission(item);
                    _context.PumpUntil(() => _adapter.AssemblyData[1] == 1);
                    // the device refuses a second connection while the first is open
                    _vm.TestTransmission(item);
                    _context.PumpUntil(() => completed.Count == 2, 40000);
                    Assert.StartsWith("ForwardOpen failed", completed[0].Error.Message);
                    Assert.Null(completed[1].Error);
                }
                else
                {
                    // a new instance, then a second Start on the same one
                    again.Start();
                }

                GeneralObjectSequ sequ = RunSequence("127.0.0.12", new GeneralObjectRequest(CIPClassCode.Assembly, CIPServiceCode.GetAttributeSingle, 150, 3));
                Assert.Equal(new byte[] { 0, 1, 19, 0, 0, 0 }, sequ.Reply.Single().MRResponseData);
            }
        }
    }
}
