namespace EthernetIPTool.EthernetIP.TORRELIO
{
	/// <summary>
	/// Possible result of configuring an EIP node MAC and TCP IP configuration
	/// </summary>
	public enum TORRELIOConfigResult
	{
		/// <summary>
		/// The configuration was successful
		/// </summary>
		Success,
		/// <summary>
		/// The configuration was not successful due to some of the config values were not valid
		/// </summary>
		InvalidConfig,
		/// <summary>
		/// The configuration request was rejected due to the password was not matched
		/// </summary>
		InvalidPassword,
		/// <summary>
		/// Some uknown error has happened during the configuration process.
		/// Possible reason: Remote EIP node may not belongs to TORRELIO, or the attribute format is different.
		/// </summary>
		ErrUnknown,
    }
}
