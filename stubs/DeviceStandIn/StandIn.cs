// Stand-in for EtherNet/IP devices and TORRELIO modules, so the program's jobs can run where no
// device is. Every reply is encoded here from the devices' state and the request. Not a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Plays the devices on 0.0.0.0: List Identity on UDP 44818, the TORRELIO scan and configure
    /// messages on UDP 3250, explicit messaging on TCP 44818 (the device is the one whose address
    /// the client connected to) and cyclic data on UDP 2222.
    /// </summary>
    public class StandIn : IDisposable
    {
        private const int EipPort = 44818;
        private const int ModulePort = 3250;
        private const int IoPort = 2222;

        private readonly List<Device> _devices;
        private readonly UdpClient _listIdentity;
        private readonly UdpClient _module;
        private readonly UdpClient _io;
        private readonly TcpListener _explicit;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly Dictionary<uint, Connection> _connections = new Dictionary<uint, Connection>();
        private uint _nextId = 0x1000;

        private class Connection
        {
            public Device Device;
            public byte[] Originator;   // connection serial, vendor ID and originator serial
        }

        public StandIn(params Device[] devices)
        {
            _devices = devices.ToList();
            _listIdentity = new UdpClient(new IPEndPoint(IPAddress.Any, EipPort));
            _module = new UdpClient(new IPEndPoint(IPAddress.Any, ModulePort));
            _io = new UdpClient(new IPEndPoint(IPAddress.Any, IoPort));
            _explicit = new TcpListener(IPAddress.Any, EipPort);
            _explicit.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _explicit.Start();
            Run(() => Receive(_listIdentity, AnswerListIdentity));
            Run(() => Receive(_module, AnswerModule));
            Run(() => Receive(_io, TakeOutput));
            Run(Accept);
        }

        public void Dispose()
        {
            _listIdentity.Close();
            _module.Close();
            _io.Close();
            _explicit.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }

        private static void Run(ThreadStart loop)
        {
            new Thread(() =>
            {
                try { loop(); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
        }

        private void Receive(UdpClient udp, Func<byte[], IEnumerable<byte[]>> answer)
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref sender);
                List<byte[]> replies;
                lock (_devices)
                {
                    replies = answer(request).ToList();
                }
                foreach (byte[] reply in replies)
                {
                    udp.Send(reply, reply.Length, sender);
                }
            }
        }

        // ---- List Identity ----

        private IEnumerable<byte[]> AnswerListIdentity(byte[] request)
        {
            if (request.Length < 24 || BitConverter.ToUInt16(request, 0) != 0x63)
            {
                yield break;
            }
            // All the devices answer from this one socket, so their replies share a source address
            // and only the socket address inside each item tells them apart; a real device replies
            // from its own address.
            foreach (Device device in _devices.Where(d => !d.IsModule))
            {
                Writer item = new Writer();
                item.U16(1);                                                   // encapsulation version
                item.Bytes(0, 2, (byte)(EipPort >> 8), (byte)(EipPort & 0xFF)); // sockaddr family, port (big endian)
                item.Bytes(IPAddress.Parse(device.IpAddr).GetAddressBytes());
                item.Bytes(new byte[8]);
                item.U16(0xFADB);                                              // vendor ID
                item.U16(0x0C);                                                // device type: communications adapter
                item.U16(1);                                                   // product code
                item.Bytes(1, 0);                                              // revision
                item.U16(0);                                                   // status
                item.U32(BitConverter.ToUInt32(Mac(device), 2));               // serial number
                item.ShortString(device.ProductName);
                item.Bytes(3);                                                 // state: operational
                Writer data = new Writer();
                data.U16(1);
                data.U16(0x0C);
                data.U16((ushort)item.Length);
                data.Bytes(item.ToArray());
                yield return Encapsulation(0x63, 0, 0, request, data.ToArray());
            }
        }

        // ---- TORRELIO modules ----

        private IEnumerable<byte[]> AnswerModule(byte[] request)
        {
            string text = Encoding.ASCII.GetString(request).TrimEnd('\0');
            if (text == "MODULE SCAN")
            {
                foreach (Device module in _devices.Where(d => d.IsModule))
                {
                    yield return Text(string.Format("Protocol version=1;FB type={0};Module version=1.0;MAC={1};IP={2};SN={3};GW={4};DHCP={5};PSWD={6};HN={7};DNS1={8};DNS2={9};",
                        module.ProductName, module.MacAddr, module.IpAddr, module.SubnetMask, module.Gateway, OnOff(module.DhcpEnabled),
                        OnOff(module.Password != ""), module.HostName, module.NameServer, module.NameServer2));
                }
            }
            else if (text.StartsWith("Configure:"))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string field in text.Substring("Configure:".Length).Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = field.IndexOfAny(new[] { ':', '=' });
                    fields[separator < 0 ? "MAC" : field.Substring(0, separator).Trim()] = (separator < 0 ? field : field.Substring(separator + 1)).Trim();
                }
                Device module = _devices.FirstOrDefault(d => d.IsModule && string.Equals(d.MacAddr, fields["MAC"], StringComparison.OrdinalIgnoreCase));
                if (module == null)
                {
                    yield break;
                }
                string password;
                if (module.Password != "" && (!fields.TryGetValue("Password", out password) || password != module.Password))
                {
                    yield return Text("Invalid Password: " + module.MacAddr);
                }
                else if (!new[] { "IP", "SN", "GW", "DNS1", "DNS2" }.All(k => fields.ContainsKey(k) && IsAddress(fields[k]))
                    || !fields.ContainsKey("DHCP") || (fields["DHCP"] != "ON" && fields["DHCP"] != "OFF"))
                {
                    yield return Text("Invalid Configuration: " + module.MacAddr);
                }
                else
                {
                    module.IpAddr = fields["IP"];
                    module.SubnetMask = fields["SN"];
                    module.Gateway = fields["GW"];
                    module.NameServer = fields["DNS1"];
                    module.NameServer2 = fields["DNS2"];
                    module.DhcpEnabled = (fields["DHCP"] == "ON");
                    module.HostName = fields.GetValueOrDefault("HN", module.HostName);
                    module.Password = fields.GetValueOrDefault("New Password", module.Password);
                    yield return Text("Reconfigured: " + module.MacAddr);
                }
            }
        }

        private static string OnOff(bool value)
        {
            return value ? "ON" : "OFF";
        }

        private static byte[] Text(string text)
        {
            return Encoding.ASCII.GetBytes(text + "\0");
        }

        private static bool IsAddress(string text)
        {
            IPAddress address;
            return IPAddress.TryParse(text, out address) && address.AddressFamily == AddressFamily.InterNetwork && text.Count(c => c == '.') == 3;
        }

        // ---- cyclic data ----

        private IEnumerable<byte[]> TakeOutput(byte[] packet)
        {
            // item count, sequenced address item (connection ID, sequence), connected data item
            if (packet.Length >= 18 && BitConverter.ToUInt16(packet, 2) == 0x8002 && BitConverter.ToUInt16(packet, 14) == 0xB1)
            {
                Connection connection;
                // Output data is stored whatever its sequence count, and a connection stays open
                // until Forward Close. A real EtherNet/IP target drops stale sequence counts and
                // closes a connection whose packets stop for longer than its timeout.
                if (_connections.TryGetValue(BitConverter.ToUInt32(packet, 6), out connection))
                {
                    // after the 2-byte sequence count and the 4-byte run/idle header
                    connection.Device.AssemblyData = packet.Skip(18 + 6).ToArray();
                }
            }
            // Nothing is sent back on the I/O connection, whereas a real target produces its data
            // to the originator at the agreed rate.
            yield break;
        }

        // ---- explicit messaging ----

        private void Accept()
        {
            while (true)
            {
                TcpClient client = _explicit.AcceptTcpClient();
                lock (_clients)
                {
                    _clients.Add(client);
                }
                Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            string localAddress = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
            Device device;
            lock (_devices)
            {
                // The device is chosen by the local address the client connected to. With no
                // device at that address, the connection is closed without any reply.
                device = _devices.FirstOrDefault(d => d.IpAddr == localAddress);
            }
            NetworkStream stream = client.GetStream();
            uint session = 0;
            using (client)
            {
                while (device != null)
                {
                    byte[] header = ReadExactly(stream, 24);
                    byte[] data = ReadExactly(stream, BitConverter.ToUInt16(header, 2));
                    ushort command = BitConverter.ToUInt16(header, 0);
                    byte[] reply;
                    if (command == 0x65)
                    {
                        session = _nextId++;
                        reply = Encapsulation(0x65, session, 0, header, data);
                    }
                    else if (command == 0x66)
                    {
                        return;
                    }
                    else if (command == 0x6F && BitConverter.ToUInt32(header, 4) != session)
                    {
                        reply = Encapsulation(0x6F, BitConverter.ToUInt32(header, 4), 0x64, header, new byte[0]);
                    }
                    else if (command == 0x6F)
                    {
                        byte[] response;
                        lock (_devices)
                        {
                            response = MessageRouter(device, data.Skip(16).Take(BitConverter.ToUInt16(data, 14)).ToArray());
                        }
                        Writer rr = new Writer();
                        rr.U32(0);
                        rr.U16(0);
                        rr.U16(2);
                        rr.U32(0);                       // null address item
                        rr.U16(0xB2);
                        rr.U16((ushort)response.Length);
                        rr.Bytes(response);
                        reply = Encapsulation(0x6F, session, 0, header, rr.ToArray());
                    }
                    else
                    {
                        reply = Encapsulation(command, session, 0x01, header, new byte[0]);
                    }
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        /// <summary>
        /// Answers one MR request: service, path size in words, logical path, data.
        /// </summary>
        private byte[] MessageRouter(Device device, byte[] request)
        {
            byte service = request[0];
            int pathEnd = 2 + request[1] * 2;
            Dictionary<int, List<int>> path = Path(request.Skip(2).Take(pathEnd - 2).ToArray());
            byte[] data = request.Skip(pathEnd).ToArray();
            int classId = path[0].FirstOrDefault(-1);
            int instance = path[1].FirstOrDefault(-1);
            int attribute = path[4].FirstOrDefault(-1);

            byte[][] attributes = null;
            if (classId == 0xF5 && instance == 1)
            {
                attributes = TcpIpAttributes(device);
            }
            else if (classId == 0xF6 && instance == 1)
            {
                attributes = EthernetLinkAttributes(device);
            }
            else if (classId == 0x04 && instance == 150)
            {
                attributes = new byte[][] { null, null, device.AssemblyData };
            }

            if (service == 0x01 && attributes != null && classId != 0x04)
            {
                return Response(service, 0, attributes.SelectMany(a => a).ToArray());
            }
            if (service == 0x0E && attributes != null && attribute >= 1 && attribute <= attributes.Length && attributes[attribute - 1] != null)
            {
                return Response(service, 0, attributes[attribute - 1]);
            }
            if (service == 0x10 && classId == 0xF5 && instance == 1)
            {
                return Response(service, SetTcpIp(device, attribute, data), new byte[0]);
            }
            if (service == 0x54 && classId == 0x06 && instance == 1)
            {
                return ForwardOpen(device, data);
            }
            if (service == 0x4E && classId == 0x06 && instance == 1)
            {
                return ForwardClose(data);
            }
            return Response(service, (byte)(attributes == null ? 0x05 : 0x08), new byte[0]);
        }

        /// <summary>
        /// Logical segments by type (0 class, 1 instance, 3 connection point, 4 attribute), each
        /// with its 8- or 16-bit values in order.
        /// </summary>
        private static Dictionary<int, List<int>> Path(byte[] path)
        {
            Dictionary<int, List<int>> segments = Enumerable.Range(0, 8).ToDictionary(i => i, i => new List<int>());
            for (int i = 0; i + 1 < path.Length;)
            {
                int type = (path[i] >> 2) & 0x07;
                if ((path[i] & 0x03) == 1)
                {
                    segments[type].Add(BitConverter.ToUInt16(path, i + 2));
                    i += 4;
                }
                else
                {
                    segments[type].Add(path[i + 1]);
                    i += 2;
                }
            }
            return segments;
        }

        private static byte[] Response(byte service, byte generalStatus, byte[] data)
        {
            return new byte[] { (byte)(service | 0x80), 0, generalStatus, 0 }.Concat(data).ToArray();
        }

        private static byte[][] TcpIpAttributes(Device device)
        {
            Writer ifConfig = new Writer();
            foreach (string address in new[] { device.IpAddr, device.SubnetMask, device.Gateway, device.NameServer, device.NameServer2 })
            {
                ifConfig.U32(Address(address));
            }
            ifConfig.String("");
            Writer hostName = new Writer();
            hostName.String(device.HostName);
            return new byte[][]
            {
                new byte[] { 1, 0, 0, 0 },                          // status: configuration obtained
                new byte[] { 0x14, 0, 0, 0 },                       // capability: DHCP, settable
                new byte[] { (byte)(device.DhcpEnabled ? 2 : 0), 0, 0, 0 },
                new byte[] { 2, 0, 0x20, 0xF6, 0x24, 0x01 },        // path to the Ethernet Link object
                ifConfig.ToArray(),
                hostName.ToArray(),
                new byte[6],                                        // safety network number
                new byte[] { 1 },                                   // TTL
                new byte[8],                                        // multicast configuration
            };
        }

        private static byte[][] EthernetLinkAttributes(Device device)
        {
            Writer label = new Writer();
            label.ShortString("port 1");
            return new byte[][]
            {
                BitConverter.GetBytes(100u),                        // speed
                new byte[] { 0x0F, 0, 0, 0 },                       // link up, full duplex, negotiated
                Mac(device),
                new byte[44],                                       // interface counters
                new byte[48],                                       // media counters
                new byte[] { 1, 0, 0, 0 },                          // control: auto-negotiate
                new byte[] { 2 },                                   // type: twisted pair
                new byte[] { 1 },                                   // state: enabled
                new byte[] { 1 },                                   // admin state: enabled
                label.ToArray(),
            };
        }

        private static byte SetTcpIp(Device device, int attribute, byte[] data)
        {
            // A startup value of 1 is accepted but stored only as DHCP off, so it reads back as 0;
            // a real device reads back the value it was set to.
            if (attribute == 3 && data.Length >= 4 && (data[0] & 0x0F) <= 2)
            {
                device.DhcpEnabled = ((data[0] & 0x0F) == 2);
                return 0;
            }
            // The domain name at the end of the value is not stored, and attribute 5 always reads
            // back with an empty domain name; a real device keeps the domain name it is given.
            if (attribute == 5 && data.Length >= 22)
            {
                device.IpAddr = Address(BitConverter.ToUInt32(data, 0));
                device.SubnetMask = Address(BitConverter.ToUInt32(data, 4));
                device.Gateway = Address(BitConverter.ToUInt32(data, 8));
                device.NameServer = Address(BitConverter.ToUInt32(data, 12));
                device.NameServer2 = Address(BitConverter.ToUInt32(data, 16));
                return 0;
            }
            if (attribute == 6 && data.Length >= 2 && data.Length >= 2 + BitConverter.ToUInt16(data, 0))
            {
                device.HostName = Encoding.ASCII.GetString(data, 2, BitConverter.ToUInt16(data, 0));
                return 0;
            }
            return (byte)(attribute == 3 || attribute == 5 || attribute == 6 ? 0x09 : 0x0E);
        }

        private byte[] ForwardOpen(Device device, byte[] data)
        {
            // O->T parameters at 26, T->O at 32, the path size in words at 35, the path from 36
            Dictionary<int, List<int>> path = Path(data.Skip(36).Take(data[35] * 2).ToArray());
            byte[] originator = data.Skip(10).Take(8).ToArray();
            // a second connection to the same device is refused while the first is open (ownership)
            if (path[0].FirstOrDefault() != 0x04 || path[3].FirstOrDefault() != 150 || (BitConverter.ToUInt16(data, 26) & 0x1FF) != 12
                || _connections.Values.Any(c => c.Device == device))
            {
                // The refusal has general status 0x01 and no additional status words, whereas a
                // real target's error reply carries an extended status that gives the reason.
                return Response(0x54, 0x01, originator.Concat(new byte[] { 0, 0 }).ToArray());
            }
            uint id = _nextId++;
            _connections[id] = new Connection { Device = device, Originator = originator };
            Writer reply = new Writer();
            reply.U32(id);
            reply.U32(BitConverter.ToUInt32(data, 6) != 0 ? BitConverter.ToUInt32(data, 6) : _nextId++);
            reply.Bytes(originator);
            reply.Bytes(data.Skip(22).Take(4).ToArray());             // O->T API = RPI
            reply.Bytes(data.Skip(28).Take(4).ToArray());             // T->O API = RPI
            reply.Bytes(0, 0);
            return Response(0x54, 0, reply.ToArray());
        }

        private byte[] ForwardClose(byte[] data)
        {
            byte[] originator = data.Skip(2).Take(8).ToArray();
            uint id = _connections.FirstOrDefault(c => c.Value.Originator.SequenceEqual(originator)).Key;
            if (!_connections.Remove(id))
            {
                return Response(0x4E, 0x01, originator.Concat(new byte[] { 0, 0 }).ToArray());
            }
            return Response(0x4E, 0, originator.Concat(new byte[] { 0, 0 }).ToArray());
        }

        // ---- encoding ----

        private static byte[] Encapsulation(ushort command, uint session, uint status, byte[] requestHeader, byte[] data)
        {
            Writer packet = new Writer();
            packet.U16(command);
            packet.U16((ushort)data.Length);
            packet.U32(session);
            packet.U32(status);
            packet.Bytes(requestHeader.Skip(12).Take(8).ToArray());   // sender context, echoed
            packet.U32(0);
            packet.Bytes(data);
            return packet.ToArray();
        }

        private static byte[] Mac(Device device)
        {
            return device.MacAddr.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        /// <summary>
        /// CIP holds an address as a number with the first octet highest.
        /// </summary>
        private static uint Address(string address)
        {
            byte[] bytes = IPAddress.Parse(address).GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        private static string Address(uint address)
        {
            return new IPAddress(new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address }).ToString();
        }

        private class Writer
        {
            private readonly MemoryStream _stream = new MemoryStream();

            public long Length { get { return _stream.Length; } }

            public void Bytes(params byte[] bytes) { _stream.Write(bytes, 0, bytes.Length); }

            public void U16(ushort value) { Bytes(BitConverter.GetBytes(value)); }

            public void U32(uint value) { Bytes(BitConverter.GetBytes(value)); }

            public void ShortString(string text)
            {
                Bytes((byte)text.Length);
                Bytes(Encoding.ASCII.GetBytes(text));
            }

            /// <summary>
            /// A CIP STRING, padded to an even length.
            /// </summary>
            public void String(string text)
            {
                U16((ushort)text.Length);
                Bytes(Encoding.ASCII.GetBytes(text));
                if (text.Length % 2 != 0)
                {
                    Bytes(0);
                }
            }

            public byte[] ToArray() { return _stream.ToArray(); }
        }
    }
}
