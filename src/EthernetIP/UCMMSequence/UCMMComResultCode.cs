namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	/// <summary>
	/// UCMM communication result codes
	/// </summary>
	public enum UCMMComResultCode
	{
		/// <summary>
		/// The EIP command packet execution is successful
		/// </summary>
		OK,
		/// <summary>
		/// A transmission level error happens during the EIP command packet communication.
		/// Usually this is happening when the UCMM server closes the TCP port without a proper TCP disconnection sequence.
		/// </summary>
		TransmissionErr,
		/// <summary>
		/// A message time out has happened, which means that the response for the EIP command message has not arrived in expected time limit.
		/// </summary>
		ToutErr,
		/// <summary>
		/// An EIP message receiveing error has happend, such as status code error in Encapsulation packet header, 
		/// or general status code error in CIP response message.
		/// </summary>
		EIPErr,
		/// <summary>
		/// A data error has happend. the received packet does not match the expected packet format.
		/// </summary>
		DataErr,
	}
}
