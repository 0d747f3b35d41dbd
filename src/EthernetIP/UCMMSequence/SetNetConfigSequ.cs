/*
 * Writes the settings in NetConfig to a device in up to three steps over a registered session:
 * configuration control (DNS enable and startup configuration), then the host name, then the
 * address set. Each step builds a fresh TcpIpIfRequest, so the shared reply handler validates
 * against the request of the step just sent. After the host name, the address step runs only when
 * StartupConfiguration is StoredIfConfg. Otherwise DoRequest returns false and the base class
 * unregisters and finishes.
 */
using System;
using System.Linq;
using System.IO;
using EthernetIPTool.EthernetIP.EIP.Objects.TCPIP;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	class SetNetConfigSequ : UCMMCom
	{
		private const int ConfigCtrlContext = 0x1039B;
		private const int HostNameContext = 0x1040B;
		private const int NetConfigContext = 0x103EA;

		private TcpIpIfRequest _ifRequest;

		private int _requestContext = -1;

		public SetNetConfigSequ()
		{
		}

		/// <summary>
		/// Must be set before StartCommunication. A null value throws inside the try block of
		/// DoRequest and is reported as DataErr.
		/// </summary>
		public NetworkConfig NetConfig { get; set; }

		protected override void StartCommunicationHook()
		{
			_requestContext = -1;
		}

		protected override bool HandleRxDataHook(uint replyContext, byte[] rxData, out bool handled)
		{
			handled = false;
			bool success = false;

			switch (replyContext)
			{
				case ConfigCtrlContext:
				case HostNameContext:
				case NetConfigContext:
					handled = true;
					success = HandleReply(rxData);
					break;
			}

			return success;
		}

		protected override bool DoRequest()
		{
			_requestContext = GetRequestContext();
			try
			{
				if (_requestContext == ConfigCtrlContext)
				{
					SetConfigCtrl();
					return true;
				}
				else if (_requestContext == HostNameContext)
				{
					SetHostName();
					return true;
				}
				else if (_requestContext == NetConfigContext)
				{
					// When this step is skipped, control falls through to return false, which ends
					// the sequence after the host name reply without an error Result.
					if (NetConfig.StartupConfiguration == TCPStartupConfig.StoredIfConfg)
					{
						SetNetConfig();
						return true;
					}
				}
			}
			catch (Exception e)
			{
				string context = string.Format("SetNetConfig context: {0}\r\n", _requestContext);
				Result = new UCMMComResult(UCMMComResultCode.DataErr, context + e.Message);
			}
			return false;
		}

		/// <summary>
		/// The chain runs from -1 to ConfigCtrlContext, then HostNameContext, then
		/// NetConfigContext. Anything after that maps to -1, so DoRequest returns false and the
		/// sequence ends.
		/// </summary>
		private int GetRequestContext()
		{
			switch (_requestContext)
			{
				case -1:
					return ConfigCtrlContext;
				case ConfigCtrlContext:
					return HostNameContext;
				case HostNameContext:
					return NetConfigContext;
				default:
					return -1;
			}
		}

		private void SetConfigCtrl()
		{
			_ifRequest = new TcpIpIfRequest
			{
				SessionHandle = SessionHandle,
				SenderContext = ConfigCtrlContext
			};
			MemoryStream objreqStream = _ifRequest.SetTcpConfigCtrl(new TCPConfigCtrlInfo
			{
				DnsEnable = NetConfig.DnsEnable,
				StartupConfiguration = NetConfig.StartupConfiguration
			});
			TcpCom.TransmitAsync(objreqStream.ToArray(), 0, (int)objreqStream.Length);
		}

		private bool HandleReply(byte[] rxData)
		{
			try
			{
				_ifRequest.ValidateReply(rxData);
				return true;
			}
			catch (Exception e)
			{
				string context = string.Format("SetNetConfig context: {0}\r\n", _requestContext);
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, context + e.Message);
				return false;
			}
		}

		private void SetHostName()
		{
			_ifRequest = new TcpIpIfRequest
			{
				SessionHandle = SessionHandle,
				SenderContext = HostNameContext
			};
			MemoryStream objreqStream = _ifRequest.SetHostName(NetConfig.HostName);
			TcpCom.TransmitAsync(objreqStream.ToArray(), 0, (int)objreqStream.Length);
		}

		private void SetNetConfig()
		{
			_ifRequest = new TcpIpIfRequest
			{
				SessionHandle = SessionHandle,
				SenderContext = NetConfigContext
			};
			// All six address fields are passed on as given; none is checked here.
			MemoryStream objreqStream = _ifRequest.SetIp(NetConfig.IpAddr, NetConfig.NetMask, NetConfig.GatewayIP, NetConfig.NameServerIP, NetConfig.NameServer2IP, NetConfig.DomainName);
			TcpCom.TransmitAsync(objreqStream.ToArray(), 0, (int)objreqStream.Length);
		}
	}
}
