/*
 * Holds the state for one unconnected explicit request, turns it into an encapsulated UCMM packet,
 * and checks the matching reply. Derived classes set ClassCode, InstanceID, ServiceCode,
 * AttributeID and RequestData and then call Request(); callers set SessionHandle and SenderContext
 * beforehand. GetReply compares the reply against the same SenderContext and ServiceCode. The
 * reply must therefore be checked before the object is reused for another request.
 */
using System;
using System.IO;
using EthernetIPTool.EthernetIP.EIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.CIP.Path;

namespace EthernetIPTool.EthernetIP
{
    internal abstract class UCMMObjectRequest
    {
        public UCMMObjectRequest()
        {
            // Starts with an empty payload, which the setter below permits, and success statuses
            // so the properties read as success before any reply is checked.
            RequestData = new byte[0];
            ReplyHeaderStatus = EncapsulationStatus.Success;
            ReplyMRGeneralStatus = CIPGeneralSatusCode.Success;
        }

        #region Set Request
        protected CIPLogicalFormat _logicalPathFormat;
        public uint SessionHandle { get; set; }
        public uint SenderContext { get; set; }
        public CIPClassCode ClassCode { get; protected set; }
        public CIPServiceCode ServiceCode { get; protected set; }
        public ushort InstanceID { get; protected set; }
        public ushort? AttributeID { get; protected set; }
        protected byte[] _requestData;
        protected byte[] RequestData
        {
            get { return _requestData; }
            set
            {
                // Null is rejected; requests without a payload use an empty array instead.
                if (value == null) { throw new ArgumentNullException(); }
                _requestData = value;
            }
        }

        protected MemoryStream Request()
        {
            // The uint context is sent as four bytes in host byte order, and GetReply converts the
            // reply's bytes back the same way, so the round trip matches on one machine, e.g. 1
            // becomes 01 00 00 00 on a little-endian host.
            byte[] senderContext = GetSenderContext(SenderContext);
            UCMMRequestPacket request = new UCMMRequestPacket(SessionHandle, senderContext)
            {
                MRRequest =
                {
                    Service = ServiceCode
                }
            };

            CIPLogicalPath requestPath = new CIPLogicalPath()
            {
                Class = (byte)ClassCode,
                Instance = InstanceID,
                Attribute = AttributeID,
                LogicalFormat = _logicalPathFormat
            };
            request.MRRequest.RequestPath = requestPath.Path;
            request.MRRequest.RequestData = RequestData;

            MemoryStream req = new MemoryStream();
            request.Serialize(req);
            return req;
        }

        #endregion

        #region Get Reply
        public EncapsulationStatus ReplyHeaderStatus { get; private set; }
        public CIPGeneralSatusCode ReplyMRGeneralStatus { get; private set; }
        public uint ReplySenderContext { get; private set; }

        protected void GetReply(byte[] data, out UCMMReplyPacket reply)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            // Resetting both statuses first keeps a failure recorded from an earlier reply from
            // surviving a later successful one.
            ReplyHeaderStatus = EncapsulationStatus.Success;
            ReplyMRGeneralStatus = CIPGeneralSatusCode.Success;
            MemoryStream reply_ms = new MemoryStream(data);
            reply = new UCMMReplyPacket();
            reply.Deserialize(reply_ms);
            // Checks run in a fixed order and stop at the first failure with an
            // InvalidOperationException. Only header and general status failures are copied into
            // their properties, and ReplySenderContext is set only once the header check passed.
            if (reply.Header.Status != EncapsulationStatus.Success)
            {
                ReplyHeaderStatus = reply.Header.Status;
                throw new InvalidOperationException("Encapsulation Header Status: " + reply.Header.Status);
            }
            ReplySenderContext = GetSenderContext(reply.Header.SenderContext);
            if (ReplySenderContext != SenderContext)
            {
                throw new InvalidOperationException("Invalid SenderContext: " + ReplySenderContext);
            }
            // Compares against the ServiceCode currently held, not a value saved when the request
            // was built.
            if (reply.MRResponse.ReplyService != ServiceCode)
            {
                throw new InvalidOperationException("Invalid ReplayService Code: " + reply.MRResponse.ReplyService);
            }
            if (reply.MRResponse.GeneralStatus != CIPGeneralSatusCode.Success)
            {
                ReplyMRGeneralStatus = reply.MRResponse.GeneralStatus;
                throw new InvalidOperationException("MRRequest failed, GeneralStatus: " + reply.MRResponse.GeneralStatus);
            }
        }

        public void ValidateReply(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            UCMMReplyPacket reply = null;
            GetReply(data, out reply);
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Reads only the encapsulation header from the start of the data and uses no instance
        /// state, so it works on any reply bytes regardless of which request produced them.
        /// </summary>
        public static EncapsulationHeader GetHeader(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            MemoryStream reply_ms = new MemoryStream(data);
            EncapsulationHeader reply = new EncapsulationHeader();
            reply.Deserialize(reply_ms);
            return reply;
        }

        public static byte[] GetSenderContext(uint context)
        {
            return BitConverter.GetBytes(context);
        }

        public static uint GetSenderContext(byte[] context)
        {
            if (context == null) { throw new ArgumentNullException("context"); }
            // Reads the first four bytes in host order; BitConverter throws if fewer than four are
            // present.
            return BitConverter.ToUInt32(context, 0);
        }
        #endregion
    }
}
