/*
 * Pairs the class, instance, optional attribute and service of one request with its response data.
 */
namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	class GeneralObjectReply
	{
		public CIP.CIPClassCode ClassCode { get; set; }

		public int InstanceID { get; set; }

		public int? AttributeID { get; set; }

		public CIP.CIPServiceCode ServiceCode { get; set; }

		public byte[] MRResponseData { get; set; }
	}
}
