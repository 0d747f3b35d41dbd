/*
 * Holds the text constants of the scan exchange: the field delimiter and key/value separator, the
 * keys the parser matches, the ON/OFF values and the message tokens. ScanRequestBytes builds the
 * scan request payload, which is the ASCII scan token followed by one zero byte.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
    static class TORRELIOTokens
    {
        /// <summary>
        /// The parser splits on each character of these strings, so each acts as a one-character
        /// separator.
        /// </summary>
        public const string KEY_VAL_TOKEN = "=";
        public const string DELIMITER = ";";

        public const string PROT_VER = "Protocol version";
        public const string TYPE = "FB type";
        public const string MODULE_VER = "Module version";
        public const string MAC_ADDR = "MAC";
        public const string IP_ADDR = "IP";
        public const string SUBNET_MASK = "SN";
        public const string GATEWAY = "GW";
        public const string DHCP = "DHCP";
        public const string PASSWORD_ENABLED = "PSWD";
        public const string HOST_NAME = "HN";
        public const string NAME_SERVER = "DNS1";
        public const string NAME_SERVER2 = "DNS2";

        public const string PASSWORD = "Password:";
        public const string NEW_PASSWORD = "New Password";

        /// <summary>
        /// The parser compares these without regard to case, so "on" and "Off" also decode.
        /// </summary>
        public const string TRUE = "ON";
        public const string FALSE = "OFF";

        public const string SCAN_TOKEN = "MODULE SCAN";
        public const string CONFIG_TOKEN = "Configure:";
        public const string RECONFIG_TOKEN = "Reconfigured:";
        public const string CONFIG_ERR_TOKEN = "Invalid Configuration:";
        public const string CONFIG_ERR_PSWD = "Invalid Password:";

        public static byte[] ScanRequestBytes()
        {
            // Example: the 11-character token gives 12 bytes, and the last one is 0.
            return new List<byte>(Encoding.ASCII.GetBytes(SCAN_TOKEN)) { 0 }.ToArray();
        }
    }
}
