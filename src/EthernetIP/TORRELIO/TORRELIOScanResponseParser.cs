/*
 * Removes one trailing zero byte, decodes the rest with Encoding.Default and splits it into
 * fields, then splits each field into a key and a value. Keys are matched to the token constants
 * without regard to case, and each value goes to the matching property. Unknown keys are skipped.
 * A field that does not split into exactly two parts stops the parse, while a bad ON/OFF value
 * marks the result failed but lets parsing go on. Response returns the same event-args object that
 * Parse fills, so repeated calls on one instance accumulate into it.
 */
using System;
using System.Text;
using EthernetIP.Communication.Scanner;

namespace EthernetIPTool.EthernetIP.TORRELIO
{
    /// <summary>
    /// Parses the semicolon-separated "key=value" text a module sends back to a scan request,
    /// filling one TORRELIOScanResponseEventArgs per parser instance.
    /// </summary>
    internal class TORRELIOScanResponseParser : IUdpResponseParser
    {
        public TORRELIOScanResponseParser()
        {
            _scanResponse = new TORRELIOScanResponseEventArgs();
            // Only IpAddr gets an empty default here; the other text properties keep whatever the
            // event-args constructor gives them.
            _scanResponse.IpAddr = "";
        }
    
        public bool Parse(byte[] response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // An empty array makes this index -1, so Parse throws IndexOutOfRangeException.
            if (response[response.Length - 1] == 0)
            {
                // Only one trailing zero is removed; for example, "A=1;" followed by a 0 byte
                // decodes as "A=1;".
                byte[] noZero = new byte[response.Length - 1];
                Array.Copy(response, noZero, noZero.Length);
                response = noZero;
            }

            bool isOk = true;
            string miscFieldString = Encoding.Default.GetString(response);
            // Empty entries are dropped, so a trailing or doubled semicolon yields no extra field.
            string[] miscFieldStrings = miscFieldString.Split(TORRELIOTokens.DELIMITER.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string miscFieldStr in miscFieldStrings)
            {
                // With RemoveEmptyEntries, "HN=" gives one part and fails, and "a=b=c" gives three
                // parts and fails too.
                string[] keyValStrings = miscFieldStr.Split(TORRELIOTokens.KEY_VAL_TOKEN.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (keyValStrings.Length != 2)
                {
                    isOk = false;
                    // Breaking out leaves the fields parsed before this one already stored in the
                    // response.
                    break;
                }
                // Keys and values are trimmed first, so " dhcp = on " matches the DHCP key and
                // decodes as true.
                keyValStrings[0] = keyValStrings[0].Trim();
                keyValStrings[1] = keyValStrings[1].Trim();
                if (IsKey(keyValStrings[0], TORRELIOTokens.PROT_VER))
                {
                    _scanResponse.ProtocolVersion = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.TYPE))
                {
                    _scanResponse.DeviceType = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.MODULE_VER))
                {
                    _scanResponse.ModuleVersion = keyValStrings[1];                    
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.MAC_ADDR))
                {
                    _scanResponse.MacAddr = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.IP_ADDR))
                {
                    _scanResponse.IpAddr = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.SUBNET_MASK))
                {
                    _scanResponse.SubnetMask = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.GATEWAY))
                {
                    _scanResponse.Gateway = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.DHCP))
                {
                    bool dhcpBool;
                    // On a bad value DecodeBool outputs false, so DHCPEnabled is still set to
                    // false and the loop goes on.
                    if (!DecodeBool(keyValStrings[1], out dhcpBool))
                    {
                        isOk = false;
                    }
                    _scanResponse.DHCPEnabled = dhcpBool;
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.PASSWORD_ENABLED))
                {
                    bool passwordEnabled;
                    if (!DecodeBool(keyValStrings[1], out passwordEnabled))
                    {
                        isOk = false;
                    }
                    _scanResponse.PasswordEnabled = passwordEnabled;
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.HOST_NAME))
                {
                    _scanResponse.HostName = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.NAME_SERVER))
                {
                    _scanResponse.NameServer = keyValStrings[1];
                }
                else if (IsKey(keyValStrings[0], TORRELIOTokens.NAME_SERVER2))
                {
                    _scanResponse.NameServer2 = keyValStrings[1];
                }
            }
            // True only if every field split into two parts and every ON/OFF value was recognised;
            // a reply with no fields at all returns true.
            return isOk;
        }
        

        public UdpResponseEventArgs Response
        {
            get { return _scanResponse; }
        }

        public string IpAddr
        {
            get;set;
        }

        /// <summary>
        /// Formats each byte as two hex digits followed by a space; for example, bytes 0x0A and
        /// 0xFF give "0A FF ".
        /// </summary>
        private string GetByteString(byte[] response)
        {
            string retString = "";
            foreach (byte b in response)
            {
                string byteString = String.Format("{0:X2} ", b);
                retString += byteString;
            }
            return retString;
        }

        private bool IsKey(string key, string keyToken)
        {
            // Compares lower-cased copies, so "dns1" matches "DNS1".
            return key.ToLower() == keyToken.ToLower();
        }

        private bool DecodeBool(string val, out bool decodedVal)
        {
            // Starts as false, so the out value is defined even when the text is neither token.
            decodedVal = false;
            bool isOk = true;
            if (val.ToLower() == TORRELIOTokens.TRUE.ToLower())
            {
                decodedVal = true;
            }
            else if (val.ToLower() == TORRELIOTokens.FALSE.ToLower())
            {
                decodedVal = false;
            }
            else
            {
                isOk = false;
            }
            return isOk;
        }

        private TORRELIOScanResponseEventArgs _scanResponse;
    }
}
