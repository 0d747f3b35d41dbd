/*
 * An immutable pair of a result code and a message describing how a sequence ended.
 */
namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	public class UCMMComResult
	{
		public UCMMComResultCode ResultCode { get; private set; }
		public string Message { get; private set; }

		public UCMMComResult(UCMMComResultCode resultCode, string message)
		{
			ResultCode = resultCode;
			Message = message;
		}
	}
}
