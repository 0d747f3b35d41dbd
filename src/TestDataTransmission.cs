using EthernetIPTool.EthernetIP;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.CIP.Objects.ConnectionManager;
using EthernetIPTool.EthernetIP.CIP.Path;
using EthernetIPTool.EthernetIP.EIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.Helper;
using EthernetIPTool.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EthernetIPTool
{
    /// <summary>
    /// Drives one full test run: Forward Open over TCP, twenty cyclic UDP outputs, then Forward
    /// Close on a new TCP session. Every step runs on the calling thread and blocks it for about
    /// twenty seconds.
    /// </summary>
    class TestDataTransmission
    {
        public DeviceData DeviceData { get; set; }
        private TcpClient _tcpClient;
        private byte[] _readBuffer = new byte[1500];

        //provided by register session
        private uint _sessionHandle;
        private uint _O2T_ConnectionID;
        /// <summary>
        /// Starts at 1 and goes up by one for each datagram. It feeds both the packet sequence
        /// number and the first field of the payload.
        /// </summary>
        private ushort _sequenceCount = 1;
        private ForwardOpenSuccessPacket _fwdOpenSuccess;

        public TestDataTransmission()
        {

        }

        public void Start()
        {
            // The TCP session is only needed to set up the connection. After Forward Open it is
            // closed, and the cyclic data goes over UDP without it.
            Connect();
            try
            {
                RegisterSession(123);
                ForwardOpen(777);
            }
            finally
            {
                Disconnect();
            }
            // _count is reset here, so the send loop runs once on every Start.
            _count = 0;
            while (_count++ < 1)
            {
                _dataVal = 0;
                while (_dataVal < 20)
                {
                    // Sends values 0 through 19 in order, one each second, which matches the 1 s
                    // O2T RPI set in CreateForwardOpenPacket.
                    SendData(GetS302Data(_dataVal++));
                    Thread.Sleep(1000);
                } 
            }

            // Forward Close needs a registered session, so a new TCP connection and session are
            // set up. The first ones were closed before sending.
            Connect();
            try
            {
                RegisterSession(778);
                // Uses _fwdOpenSuccess, which ForwardOpen has checked.
                ForwardClose(888);
            }
            finally
            {
                Disconnect();
            }
        }

        private void Connect()
        {
            _tcpClient = new TcpClient();
            _tcpClient.Connect(DeviceData.IpAddr, (int)EIPPorts.ExpMsgTCPPort);
        }

        private void Disconnect()
        {
            _tcpClient.GetStream().Close();
            _tcpClient.Close();
        }

        /// <summary>
        /// Sends an EIP packet and returns an EIP reply packet
        /// </summary>
        /// <param name="requestStream"></param>
        /// <returns></returns>
        private byte[] SendReceive(MemoryStream requestStream)
        {
            // and get the response -- some messages will take a long time to respond.
            var stream = _tcpClient.GetStream();

            stream.Write(requestStream.ToArray(), 0, (int)requestStream.Length);
            // Reads until the 24-byte encapsulation header and the length it gives are in, so a
            // reply split across TCP segments is whole. A reply longer than 1500 bytes comes back
            // truncated. A closed connection gives an empty array.
            int bytesRead = stream.Read(_readBuffer, 0, _readBuffer.Length);
            int more = bytesRead;
            while (more > 0 && (bytesRead < 24 || bytesRead < 24 + BitConverter.ToUInt16(_readBuffer, 2)))
            {
                more = stream.Read(_readBuffer, bytesRead, _readBuffer.Length - bytesRead);
                bytesRead += more;
            }
            var rtnVal = new byte[bytesRead];
            Array.Copy(_readBuffer, 0, rtnVal, 0, bytesRead);

            return rtnVal;
        }

        /// <summary>
        /// Send Register CIP packet and get response
        /// </summary>
        /// <param name="context"></param>
        private void RegisterSession(uint context)
        {
            // The sender context sent here is echoed back by the device in the reply header.
            RegisterSessionPacket packet = new RegisterSessionPacket(UCMMObjectRequest.GetSenderContext(context));

            //serialize the packet...
            MemoryStream packetStream = new MemoryStream();
            packet.Serialize(packetStream);

            //call send receive...
            MemoryStream responseStream = new MemoryStream(SendReceive(packetStream));
            packet.Deserialize(responseStream);
            // A non-zero encapsulation status means no session exists. The exception stops Start
            // before Forward Open.
            if (packet.Header.Status != EncapsulationStatus.Success)
            {
                throw new InvalidOperationException("RegisterSession failed: " + packet.Header.Status);
            }

            // Every later request must carry this session handle.
            _sessionHandle = packet.Header.SessionHandle;

        }

        private void UnregisterSession()
        {
            UnRegisterSessionPacket packet = new UnRegisterSessionPacket(_sessionHandle);

            var packetStream = new MemoryStream();
            packet.Serialize(packetStream);

            _tcpClient.GetStream().Write(packetStream.ToArray(), 0, (int)packetStream.Length);

            Disconnect();
        }

        private void ForwardOpen(uint context)
        {
            // first we need to create our CIP request
            // For this example we use the class code, instance and attribute enums
            // CIP Class Code 0x06, Connection Manager Object's,Instance 0x01
            GeneralObjectRequest request = new GeneralObjectRequest(CIPClassCode.ConnectionManager, CIPServiceCode.ConnectionManager_ForwardOpen, 1, null);
            request.SessionHandle = _sessionHandle;
            request.SenderContext = context;

            ForwardOpenPacket fwdOpenPacket = CreateForwardOpenPacket();
            MemoryStream fwdOpenStream = new MemoryStream();
            fwdOpenPacket.Serialize(fwdOpenStream);

            //The request must be properly formatted, the mr request is the 'payload' of the CIP Packet
            request.ObjectRequestData = fwdOpenStream;

            //Get CIP MessageRequest
            MemoryStream objectRequestStream = request.GetObjectRequest();

            // We send the request and get the response
            byte[] responseData = SendReceive(objectRequestStream);

            // Get the object's specific reply from the CIP object reply
            byte[] replyData = null;


            // _fwdOpenSuccess is cleared first, so a reply of an earlier Start does not count. After
            // a refusal, or a failure while parsing the reply (caught here), it stays null and the
            // check below throws, so no data goes out on connection ID 0.
            _fwdOpenSuccess = null;
            try
            {
                replyData = request.GetObjectReply(responseData);
                if (replyData != null)
                {
                    ForwardOpenSuccessPacket fosPacket = new ForwardOpenSuccessPacket();
                    MemoryStream stream = new MemoryStream(replyData);
                    fosPacket.Deserialize(stream);

                    // UDP output datagrams must carry the O2T connection ID the device assigned,
                    // not the 0 sent in the request.
                    _O2T_ConnectionID = fosPacket.O2T_ConnectionID;
                    _fwdOpenSuccess = fosPacket;
                    
                }
                else if (request.ReplyMRGeneralStatus != CIPGeneralSatusCode.Success)
                {
                    UCMMReplyPacket fwdXXPacketReply = request.UCMMReply;
                    ForwardXXErrorPacket fwdXXPacket = new ForwardXXErrorPacket();
                    MemoryStream stream = new MemoryStream(fwdXXPacketReply.MRResponse.ResponseData);
                    fwdXXPacket.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                
            }
            if (_fwdOpenSuccess == null)
            {
                throw new InvalidOperationException("ForwardOpen failed: " + request.ReplyMRGeneralStatus);
            }
        }

        /// <summary>
        /// Builds the Forward Open request for the test connection
        /// </summary>
        /// <returns></returns>
        private ForwardOpenPacket CreateForwardOpenPacket()
        {
            var packet = new ForwardOpenPacket();
            //Path should be converted from text: 20.04.24.96.2C.64
            var path = new CIPLogicalPath()
            {
                LogicalFormat = CIPLogicalFormat.Addr_8bit,
                Class = (byte)CIPClassCode.Assembly,
                ConnectionPoint1 = 150,
                ConnectionPoint2 = 100
            };

            // The path is class 0x04 with connection points 150 and 100 in 8-bit logical format.
            // ForwardClose must send the same path.
            packet.Connection_Path = path.Path;
            packet.Connection_Path_Size = (byte)path.PathSize;

            packet.PriorityTimeTick = 5;
            packet.TimeoutTicks = 100;

            // Both IDs are left at 0 here. The values actually in use come back in the Forward
            // Open reply.
            packet.O2T_ConnectionId = 0;
            packet.T2O_ConnectionId = 0;

            // With an RPI of 1 s, a multiplier code of 2 gives a timeout of several seconds, so a
            // UDP send must arrive within that window.
            packet.ConnectionTimeoutMultiplier = 2;

            //O2T
            packet.O2T_RPI = 1000000; //in us
            // This sets bits 0-7 to a connection size of 0x0C bytes, bits 10-11 to 1, bits 13-14
            // to 2, and bit 15 to 0. Bit 9 is 0, so the size is fixed. The result is 0x0C | 1<<10
            // | 2<<13 = 0x440C.
            var params1 = new BitArray(16);
            params1.SetBits(0x0C, 0, 0, 8);
            params1[9] = false;
            params1.SetBits(1, 0, 10, 2);
            params1.SetBits(2, 0, 13, 2);
            params1[15] = false;
            packet.O2T_ConnectionParameters = BitConverter.ToUInt16(params1.ByteArray, 0);


            //T2O
            packet.T2O_RPI = 3000000; //in us
            // Built the same way with a size of 0x02 and bit 15 set: 0x02 | 1<<10 | 2<<13 | 1<<15
            // = 0xC402.
            var params2 = new BitArray(16);
            params2.SetBits(0x02, 0, 0, 8);
            params2[9] = false;
            params2.SetBits(1, 0, 10, 2);
            params2.SetBits(2, 0, 13, 2);
            params2[15] = true;
            packet.T2O_ConnectionParameters = BitConverter.ToUInt16(params2.ByteArray, 0);

            // Bits 4-6 are 1 and bits 0-3 are 1, with bit 7 cleared, giving a trigger byte of
            // 0x11.
            var trigger = new BitArray(8);
            trigger[7] = false;
            trigger.SetBits(1, 0, 4, 3);
            trigger.SetBits(1, 0, 0, 4);
            packet.TransportTrigger = trigger.ByteArray[0];
            
            return packet;
        }

        private void SendData(byte[] data)
        {
            var packet = new ConnectedDataPacket()
            {
                ConnectionID = _O2T_ConnectionID,
                SequenceNb = 7u + _sequenceCount,
            };
            uint runIdle = 1;

            //Data
            var lst = new List<byte>();
            // _sequenceCount is a ushort, so 2 bytes are written here and then 4 bytes of runIdle.
            // It wraps to 0 after 65535.
            lst.AddRange(BitConverter.GetBytes(_sequenceCount++));
            lst.AddRange(BitConverter.GetBytes(runIdle));
            lst.AddRange(data);
            packet.Data = lst.ToArray();

            MemoryStream sendStream = new MemoryStream();
            packet.Serialize(sendStream);

            // Use udpClient to send datagram to ipaddr:2222
            using (var udpClient = new UdpClient())
            {
                IPAddress ipaddr;
                // If IpAddr does not parse, ipaddr is null and creating the IPEndPoint throws.
                IPAddress.TryParse(DeviceData.IpAddr, out ipaddr);
                var endPoint = new IPEndPoint(ipaddr, (int)EIPPorts.ImpMsgUDPPort);
                udpClient.Send(sendStream.ToArray(), (int)sendStream.Length, endPoint);
            }
        }

        private int _count;
        private int _dataVal;

        /// <summary>
        /// Returns 6 bytes: 00 01 followed by val as a little-endian int. For val 3 that is 00 01
        /// 03 00 00 00.
        /// </summary>
        private byte[] GetS302Data(int val)
        {
            //Bit 0 = Run/Idle (Run = 1; Idle = 0) Bit 1 = 0 (reserved) Bit 2 = Run/Idle (Run = 1; Idle = 0) Bit 3 - 31 = 0 (reserved)
            var runIdle = new byte[2] { 0x00, 0x01 };
            var lst = new List<byte>();
            lst.AddRange( runIdle);
            lst.AddRange( BitConverter.GetBytes(val));
            return lst.ToArray();
        }

        private int _nopCount = 0;

        private void SendNop()
        {
            NopPacket nop = new NopPacket();
            nop.SessionHandle = _sessionHandle;

            var nopStream = new MemoryStream();
            nop.Serialize(nopStream);
            _tcpClient.GetStream().Write(nopStream.ToArray(), 0, (int)nopStream.Length);
        }

        /// <summary>
        /// Sends the Forward Close request for the connection opened by ForwardOpen
        /// </summary>
        private void ForwardClose(uint context)
        {
            // first we need to create our CIP request
            // For this example we use the class code, instance and attribute enums
            // CIP Class Code 0x06, Connection Manager Object's,Instance 0x01
            GeneralObjectRequest request = new GeneralObjectRequest(CIPClassCode.ConnectionManager, CIPServiceCode.ConnectionManager_ForwardClose, 1, null);
            request.SessionHandle = _sessionHandle;
            request.SenderContext = context;

            ForwardClosePacket packet = new ForwardClosePacket()
            {
                ConnectionSerialNumber = _fwdOpenSuccess.ConnectionSerialNumber,
                OriginatorVendorId = _fwdOpenSuccess.OriginatorVendorID,
                OriginatorSerialNumber = _fwdOpenSuccess.OriginatorSerialNumber
            };

            //Path
            var pathObj = new CIPLogicalPath()
            {
                LogicalFormat = CIPLogicalFormat.Addr_8bit,
                Class = (byte)CIPClassCode.Assembly,
                ConnectionPoint1 = 150, 
                ConnectionPoint2 = 100
            };
            packet.Connection_Path = pathObj.Path;
            packet.Connection_Path_Size = (byte)pathObj.PathSize;

            MemoryStream fwdCloseStream = new MemoryStream();
            packet.Serialize(fwdCloseStream);

            //The request must be properly formatted, the mr request is the 'payload' of the CIP Packet
            request.ObjectRequestData = fwdCloseStream;

            //Get CIP MessageRequest
            MemoryStream objectRequestStream = request.GetObjectRequest();

            // We send the request and get the response
            byte[] responseData = SendReceive(objectRequestStream);

            // Get the object's specific reply from the CIP object reply
            byte[] replyData = null;

            try
            {
                replyData = request.GetObjectReply(responseData);
                if (replyData != null)
                {
                    ForwardCloseSuccessPacket fcsPacket = new ForwardCloseSuccessPacket();
                    MemoryStream stream = new MemoryStream(replyData);
                    fcsPacket.Deserialize(stream);
                    
                }
                else if (request.ReplyMRGeneralStatus != CIPGeneralSatusCode.Success)
                {
                    UCMMReplyPacket fwdXXPacketReply = request.UCMMReply;
                    ForwardXXErrorPacket fwdXXPacket = new ForwardXXErrorPacket();
                    MemoryStream stream = new MemoryStream(fwdXXPacketReply.MRResponse.ResponseData);
                    fwdXXPacket.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                
            }
        }
    }
}
