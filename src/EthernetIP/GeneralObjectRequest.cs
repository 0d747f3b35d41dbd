using System.IO;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;

namespace EthernetIPTool.EthernetIP
{
    /// <summary>
    /// A request of any service on any object, with the payload the caller serialized.
    /// </summary>
    internal class GeneralObjectRequest : UCMMObjectRequest
    {
        public GeneralObjectRequest(CIPClassCode classCode, CIPServiceCode serviceCode, ushort instanceId, ushort? attributeId) : base()
        {
            ClassCode = classCode;
            ServiceCode = serviceCode;
            InstanceID = instanceId;
            AttributeID = attributeId;
        }

        /// <summary>
        /// The request payload; null sends none.
        /// </summary>
        public MemoryStream ObjectRequestData { get; set; }

        /// <summary>
        /// The last reply given to GetObjectReply, kept so the error data of a failed service can
        /// be read.
        /// </summary>
        public UCMMReplyPacket UCMMReply { get; private set; }

        public MemoryStream GetObjectRequest()
        {
            RequestData = (ObjectRequestData != null ? ObjectRequestData.ToArray() : new byte[0]);
            return Request();
        }

        /// <summary>
        /// Returns the response data, or null when only the MR general status failed; every
        /// other failure throws as in GetReply.
        /// </summary>
        public byte[] GetObjectReply(byte[] data)
        {
            UCMMReplyPacket reply = null;
            try
            {
                GetReply(data, out reply);
            }
            catch (System.InvalidOperationException)
            {
                if (ReplyMRGeneralStatus == CIPGeneralSatusCode.Success)
                {
                    throw;
                }
                UCMMReply = reply;
                return null;
            }
            UCMMReply = reply;
            return reply.MRResponse.ResponseData;
        }
    }
}
