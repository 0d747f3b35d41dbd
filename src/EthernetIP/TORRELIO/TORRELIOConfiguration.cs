/*
 * Holds the settings sent to reconfigure a TORRELIO device and writes them as one
 * semicolon-separated text command. Serialize emits a fixed order: Configure with MacAddr, an
 * optional password, an optional new password, then IP, SN, GW, DHCP, HN, DNS1 and DNS2, followed
 * by a zero terminator byte. All strings start empty except NewPassword, which starts null, so by
 * default no password change is sent.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
	public class TORRELIOConfiguration
	{
		public TORRELIOConfiguration()
		{
			MacAddr = "";
			IpAddr = "";
			SubnetMask = "";
			Gateway = "";
			HostName = "";
			NameServer = "";
			NameServer2 = "";
			Password = "";
			NewPassword = null;
		}

		public string MacAddr { get; set; }

		public string IpAddr { get; set; }

		public string SubnetMask { get; set; }

		public string Gateway { get; set; }

		public bool DhcpEnabled { get; set; }

		public string HostName { get; set; }

		public string NameServer { get; set; }

		public string NameServer2 { get; set; }

		public string Password { get; set; }

		public string NewPassword { get; set; }

		public void Serialize(MemoryStream serializationStream)
		{
			if (serializationStream == null)
			{
				throw new ArgumentNullException("serializationStream");
			}

			// Keys from New Password onward use " = " between name and value, while Configure and
			// Password use a colon and one space.
			string separator = string.Format(" {0} ", "=");
			StringBuilder sb = new StringBuilder();
			sb.Append("Configure:");
			sb.Append(" ");
			sb.Append(MacAddr);
			sb.Append(";");
			// An empty Password omits the whole entry, so no Password key is sent.
			if (Password != "")
			{
				sb.Append("Password:");
				sb.Append(" ");
				sb.Append(Password);
				sb.Append(";");
			}
			// Only null omits the new password; an empty string still sends a "New Password = ;"
			// entry.
			if (NewPassword != null)
			{
				sb.Append("New Password");
				sb.Append(separator);
				sb.Append(NewPassword);
				sb.Append(";");
			}
			sb.Append("IP");
			sb.Append(separator);
			sb.Append(IpAddr);
			sb.Append(";");

			sb.Append("SN");
			sb.Append(separator);
			sb.Append(SubnetMask);
			sb.Append(";");

			sb.Append("GW");
			sb.Append(separator);
			sb.Append(Gateway);
			sb.Append(";");

			sb.Append("DHCP");
			sb.Append(separator);
			sb.Append(ToTORRELIOBool(DhcpEnabled));
			sb.Append(";");

			sb.Append("HN");
			sb.Append(separator);
			sb.Append(HostName);
			sb.Append(";");

			sb.Append("DNS1");
			sb.Append(separator);
			sb.Append(NameServer);
			sb.Append(";");

			sb.Append("DNS2");
			sb.Append(separator);
			sb.Append(NameServer2);
			sb.Append(";");

			// The text is encoded with the platform default encoding before the single zero byte
			// is appended.
			byte[] bytes = (Encoding.Default).GetBytes((sb.ToString()));
			serializationStream.Write(bytes, 0, bytes.Length);

			// The msg will be terminated by a "\0"
			serializationStream.WriteByte(0);
		}

		private string ToTORRELIOBool(bool val)
		{
			if (val)
				return "ON";
			else
				return "OFF";
		}
	}
}
