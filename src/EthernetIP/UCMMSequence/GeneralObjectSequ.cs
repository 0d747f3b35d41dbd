/*
 * Sends a queued list of general object requests one after another over a registered session and
 * collects a reply record for each. The base class calls DoRequest once the session is registered
 * and again after each handled reply. GetRequestContext advances both the sender context, starting
 * at 7100, and the list index. It returns -1 once the list is used up, which makes DoRequest
 * return false and ends the sequence. A reply is handled only when its context equals the current
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	class GeneralObjectSequ : UCMMCom
	{
		private const int StartContext = 7100;

		private int _requestObject;

		private int _requestContext = -1;

		private List<GeneralObjectRequest> _objectList = new List<GeneralObjectRequest>();

		public GeneralObjectSequ()
		{
		}

		public List<GeneralObjectReply> Reply { get; private set; }

		/// <summary>
		/// Requests must be added before StartCommunication. The list is never cleared, so a
		/// restart sends the same requests again.
		/// </summary>
		public void AddObjectRequest(GeneralObjectRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("requset");
			}

			_objectList.Add(request);
		}

		protected override void StartCommunicationHook()
		{
			_requestContext = -1;
			_requestObject = 0;
			Reply = new List<GeneralObjectReply>();
		}

		protected override bool HandleRxDataHook(uint replyContext, byte[] rxData, out bool handled)
		{
			handled = false;
			bool success = false;

			if (replyContext == _requestContext)
			{
				handled = true;
				success = HandleReply(rxData);
			}

			return success;
		}

		protected override bool DoRequest()
		{
			_requestContext = GetRequestContext();
			if (_requestContext < 0)
			{
				return false;
			}
			try
			{
				_objectList[_requestObject].SessionHandle = SessionHandle;
				_objectList[_requestObject].SenderContext = (uint)_requestContext;
				MemoryStream objReqStream = _objectList[_requestObject].GetObjectRequest();
				TcpCom.TransmitAsync(objReqStream.ToArray(), 0, (int)objReqStream.Length);
				return true;
			}
			catch (Exception e)
			{
				string objectInfo = GetObjectInfo(_objectList[_requestObject]);
				Result = new UCMMComResult(UCMMComResultCode.DataErr, objectInfo + e.Message);
			}
			return false;
		}

		/// <summary>
		/// With two requests, the first call gives context 7100 at index 0 and the second gives
		/// 7101 at index 1. The third gives 7102 at index 2, which equals the count, so it returns
		/// -1. With an empty list the first call already returns -1.
		/// </summary>
		private int GetRequestContext()
		{
			if (_requestContext == -1)
			{
				_requestContext = StartContext;
			}
			else
			{
				_requestContext++;
				_requestObject++;
			}
			if (_requestObject >= _objectList.Count)
			{
				_requestContext = -1;
			}

			return _requestContext;
		}

		private bool HandleReply(byte[] rxData)
		{
			try
			{
				// The metadata is copied from the request at the current index, which is not
				// advanced until the next DoRequest.
				GeneralObjectReply objectReply = new GeneralObjectReply
				{
					ClassCode = _objectList[_requestObject].ClassCode,
					InstanceID = _objectList[_requestObject].InstanceID,
					AttributeID = _objectList[_requestObject].AttributeID,
					ServiceCode = _objectList[_requestObject].ServiceCode,
				};
				objectReply.MRResponseData = _objectList[_requestObject].GetObjectReply(rxData);
				Reply.Add(objectReply);
				return true;
			}
			catch (Exception e)
			{
				string objectInfo = GetObjectInfo(_objectList[_requestObject]);
				Result = new UCMMComResult(UCMMComResultCode.EIPErr, objectInfo + e.Message);
				return false;
			}
		}

		private string GetObjectInfo(GeneralObjectRequest request)
		{
			// A missing AttributeID is reported as 0, and both codes are cast to byte for
			// printing.
			int cc = (byte)request.ClassCode;
			int obj = request.InstanceID;
			int attr = request.AttributeID.HasValue ? request.AttributeID.Value : 0;
			int sc = (byte)request.ServiceCode;

			return string.Format("GeneralObject ClassCode: {0}, Instance: {1}, Attribute: {2}, ServiceCode: {3}\r\n", cc, obj, attr, sc);
		}
	}
}
