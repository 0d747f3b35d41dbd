using System;
using System.Text;
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
	/// <summary>
	/// Reads the ASCII reply to a configuration message: a known prefix, then the MAC address.
	/// </summary>
	class TORRELIOConfigResponseParser : IUdpResponseParser
	{
		private TORRELIOConfigResponseEventArgs _configResponse;

		public TORRELIOConfigResponseParser()
		{
			_configResponse = new TORRELIOConfigResponseEventArgs
			{
				IpAddr = "",
				MacAddr = ""
			};
		}

		public bool Parse(byte[] response)
		{
			if (response == null)
			{
				throw new ArgumentNullException("response");
			}

			// Trim the string terminator
			if (response[response.Length - 1] == 0)
			{
				// Copy without the string terminator
				byte[] dst = new byte[response.Length - 1];
				Array.Copy(response, dst, dst.Length);
				response = dst;
			}

			// Get the ip address 
			_configResponse.IpAddr = IpAddr;
			string val = System.Text.Encoding.ASCII.GetString(response);
			val = val.Trim();
			string resultScanner = "";

			// Prefixes match regardless of case, but only at the very start of the text.
			if (val.ToLower().IndexOf("Reconfigured:".ToLower()) == 0)
			{
				resultScanner = "Reconfigured:";
				_configResponse.ConfigResult = TORRELIOConfigResult.Success;
			}
			else if (val.ToLower().IndexOf("Invalid Configuration:".ToLower()) == 0)
			{
				resultScanner = "Invalid Configuration:";
				_configResponse.ConfigResult = TORRELIOConfigResult.InvalidConfig;
			}
			else if (val.ToLower().IndexOf("Invalid Password:".ToLower()) == 0)
			{
				resultScanner = "Invalid Password:";
				_configResponse.ConfigResult = TORRELIOConfigResult.InvalidPassword;
			}
			else
			{
				// An unknown error has occured receiving the TORRELIO response
				_configResponse.ConfigResult = TORRELIOConfigResult.ErrUnknown;
				// The whole reply text is kept so an unrecognized answer can still be shown.
				_configResponse.ErrUnknown = val;
			}

			// Is known the result? SN32 (Mac Address) is also in the result string.
			if (_configResponse.ConfigResult != TORRELIOConfigResult.ErrUnknown)
			{
				// Get the mac address
				string tmp = val.Substring(resultScanner.Length);
				_configResponse.MacAddr = (tmp.Trim());
			}

			// Returns true for any non-null input; unknown replies are reported through
			// ConfigResult.
			return true;
		}

		public UdpResponseEventArgs Response
		{
			get { return _configResponse; }
		}

		public string IpAddr { get; set; }
	}
}
