/*
 * Reads a device's TCP/IP interface object and then its Ethernet link object over a registered
 * session. GetRequestContext steps through a fixed chain: from -1 to the interface context, then
 * the link context, then back to -1. DoRequest sends the request that matches the current step. On
 * -1 it returns false, which lets the base class unregister and finish. Each reply is routed by
 * its context to a handler that decodes it with the request object built for that step and stores
 * the result in a public property.
 */
using System;
using System.Linq;
using System.IO;
using EthernetIPTool.EthernetIP.EIP.Objects.TCPIP;
using EthernetIPTool.EthernetIP.EIP.Objects.Ethernet;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	class ReadNetConfigSequ : UCMMCom
	{
		private const int IfRequestContext = 0x1267;
		private const int EthRequestContext = 0xA2F6;

		private TcpIpIfRequest _ifRequest;
		private EthLinkRequest _ethRequest;

		private int _requestContext = -1;

		public ReadNetConfigSequ()
		{
		}

		public TCPIPObject TcpIpObject { get; private set; }

		public EthernetLinkObject EthLinkObject { get; private set; }
		protected override void StartCommunicationHook()
		{
			_requestContext = -1;
		}

		protected override bool HandleRxDataHook(uint replyContext, byte[] rxData, out bool handled)
		{
			handled = false;
			bool success = false;

			// Routing compares against the fixed constants rather than _requestContext, so a reply
			// is recognised by its context alone.
			if (replyContext == IfRequestContext)
			{
				handled = true;
				success = HandleTcpIpIfReply(rxData);
			}
			else if (replyContext == EthRequestContext)
			{
				handled = true;
				success = HandleEthLinkReply(rxData);
			}

			return success;
		}

		protected override bool DoRequest()
		{
			_requestContext = GetRequestContext();
			try
			{
				if (_requestContext == IfRequestContext)
				{
					RequestTcpIpIf();
					return true;
				}
				else if (_requestContext == EthRequestContext)
				{
					RequestEthLink();
					return true;
				}
			}
			catch (Exception e)
			{
				// Build or send failures become DataErr, with the context printed in decimal, for
				// example 4711 for the interface step.
				string context = string.Format("ReadNetConfig context: {0}\r\n", _requestContext);
				Result = new UCMMComResult(UCMMComResultCode.DataErr, context + e.Message);
			}
			return false;
		}

		private int GetRequestContext()
		{
			switch (_requestContext)
			{
				case -1:
					return IfRequestContext;
				case IfRequestContext:
					return EthRequestContext;
				default:
					return -1;
			}
		}

		private void RequestTcpIpIf()
		{
			_ifRequest = new TcpIpIfRequest
			{
				SessionHandle = SessionHandle,
				SenderContext = IfRequestContext
			};
			MemoryStream objreqStream = _ifRequest.GetTcpIpIf();
			TcpCom.TransmitAsync(objreqStream.ToArray(), 0, (int)objreqStream.Length);
		}

		private bool HandleTcpIpIfReply(byte[] rxData)
		{
			try
			{
				// Decoding uses the _ifRequest built by RequestTcpIpIf. Every failure is reported
				// as EIPErr with the same prefix, whatever the exception type.
				TcpIpObject = _ifRequest.GetTcpIpIfReply(rxData);
				return true;
			}
			catch (InvalidOperationException inv)
			{
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, "ReadNetConfig.TcpIpObject\r\n" + inv.Message);
				return false;
			}
			catch(IOException io)
			{
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, "ReadNetConfig.TcpIpObject\r\n" + io.Message);
				return false;
			}
			catch (Exception e)
			{
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, "ReadNetConfig.TcpIpObject\r\n" + e.Message);
				return false;
			}
		}

		private void RequestEthLink()
		{
			_ethRequest = new EthLinkRequest
			{
				SessionHandle = SessionHandle,
				SenderContext = EthRequestContext
			};
			MemoryStream objreqStream = _ethRequest.GetEthLink();
			TcpCom.TransmitAsync(objreqStream.ToArray(), 0, (int)objreqStream.Length);
		}

		private bool HandleEthLinkReply(byte[] rxData)
		{
			try
			{
				// On failure EthLinkObject keeps its previous value and Result carries the error
				// text.
				EthLinkObject = _ethRequest.GetEthLinkReply(rxData);
				return true;
			}
			catch (Exception e)
			{
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, "ReadNetConfig.EthLinkObject\r\n" + e.Message);
				return false;
			}
		}
	}
}
