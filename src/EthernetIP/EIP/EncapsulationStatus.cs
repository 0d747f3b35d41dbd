/*
 * Uint status codes from the encapsulation header, where zero means success and other values name
 * the failure.
 */
namespace EthernetIPTool.EthernetIP.EIP
{
	/// <summary>
	/// Encapsulation protocol status code definition.
	/// </summary>
	public enum EncapsulationStatus : uint
	{
		Success = 0x00000000,
		UnsupportedCommand = 0x00000001,
		InsufficientMemory = 0x00000002,
		IncorrectData = 0x00000003,
		InvalidSessionHandle = 0x00000064,
		InvalidLength = 0x00000065,
		UnsupportedProtocolRevision = 0x00000069,
	}
}
