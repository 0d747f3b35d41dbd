/*
 * Base class for request/reply sequences over a TCP channel. It registers an EtherNet/IP session,
 * lets a subclass send requests and handle replies one at a time, and then unregisters.
 * StartCommunication subscribes to the channel, resets state, calls StartCommunicationHook and
 * sends RegisterSession. The registration reply stores SessionHandle and triggers the first
 * DoRequest. Each later reply goes to HandleRxDataHook, and once the previous send has completed
 * the next DoRequest runs. A false from either step, or a timeout, unregisters the session and
 * raises Finished; a failed send finishes directly.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using EthernetIPTool.EthernetIP.Communication.TCP;
using EthernetIPTool.EthernetIP.Communication;
using EthernetIPTool.EthernetIP.CIP;
using EthernetIPTool.EthernetIP.EIP;
using EthernetIPTool.EthernetIP.EIP.SpecificPackets;
using EthernetIPTool.EthernetIP.EIP.Objects;

namespace EthernetIPTool.EthernetIP.UCMMSequence
{
	abstract class UCMMCom : IDisposable
	{
		protected const uint RegSessionContext = 0x499;

		/// <summary>
		/// Set on each send completion. IsCommunicationReady and the timeout callback wait on it so
		/// that nothing new is sent before the previous transmit has finished.
		/// </summary>
		private ManualResetEvent _eotCompleteEvent = new ManualResetEvent(false);
		private object _syncToutTimer = new object();

		private bool _sequenceSended;
		private bool _finished = true;
		private bool _dataReceived;

		private Timer _toutTimer;
		/// <summary>
		/// Counts timeout firings. Once it is above zero, TriggerTout no longer arms the timer
		/// until StartCommunication resets it.
		/// </summary>
		private int _toutRaised;

		private bool _disposed;
		private TCPCom _tcpCom;

		public UCMMCom()
		{
			Result = new UCMMComResult(UCMMComResultCode.OK, "");
			RxToutms = 5000;
			_toutTimer = new Timer(ToutTimer, null, Timeout.Infinite, Timeout.Infinite);
		}

		public event EventHandler<EventArgs> Finished;

		private void OnFinished()
		{
			EventHandler<EventArgs> finished = Finished;
			if (finished != null)
			{
				finished(this, EventArgs.Empty);
			}
		}

		public TCPCom TcpCom
		{
			get { return _tcpCom; }
			// Assigning a channel does not subscribe to it; StartCommunication does that.
			// Assigning null detaches the handlers from the current channel before clearing it.
			set
			{
				if (value != null)
				{
					_tcpCom = value;
				}
				else if (_tcpCom != null)
				{
					_tcpCom.RxData -= HandleTcpComRxData;
					_tcpCom.Eot -= HandleTcpComEot;
					_tcpCom.ClosedByRemoteStation -= HandleTcpComClosedByRemoteStation;
					_tcpCom = null;
				}
			}
		}

		public int RxToutms { get; set; }
		public UCMMComResult Result { get; protected set; }
		protected uint SessionHandle { get; private set; }

		/// <summary>
		/// Start UCMM communication.
		/// </summary>
		public void StartCommunication()
		{
			// TcpCom must be set before this call. Starting again while a sequence is running
			// throws InvalidOperationException.
			if (_disposed)
			{
				throw new ObjectDisposedException("UCMMCom");
			}

			if (!_finished)
			{
				throw new InvalidOperationException("UCMMCom");
			}

			_tcpCom.RxData += HandleTcpComRxData;
			_tcpCom.Eot += HandleTcpComEot;
			_tcpCom.ClosedByRemoteStation += HandleTcpComClosedByRemoteStation;

			Result = new UCMMComResult(UCMMComResultCode.OK, "");

			SessionHandle = 0;
			_toutRaised = 0;
			_sequenceSended = false;
			_dataReceived = false;
			_finished = false;

			StartCommunicationHook();

			// Generate the EIP packet
			_eotCompleteEvent.Reset();
			// Stale bytes are dropped so that the first read holds only the registration reply.
			_tcpCom.ClearReadBuffer();
			RegisterSession(RegSessionContext);
		}

		protected abstract void StartCommunicationHook();
		protected abstract bool HandleRxDataHook(uint replyContext, byte[] rxData, out bool handled);
		protected abstract bool DoRequest();

		protected void Finish()
		{
			_finished = true;
			_tcpCom.RxData -= HandleTcpComRxData;
			_tcpCom.Eot -= HandleTcpComEot;
			_tcpCom.ClosedByRemoteStation -= HandleTcpComClosedByRemoteStation;
			StopTout();
			OnFinished();
		}

		/// <summary>
		/// Blocks until the last send's completion event is set. It then resets the received flag,
		/// the event and the read buffer, so each call pairs with one preceding send.
		/// </summary>
		protected void IsCommunicationReady()
		{
			_eotCompleteEvent.WaitOne();
			_dataReceived = false;
			_eotCompleteEvent.Reset();
			_tcpCom.ClearReadBuffer();
		}

		protected bool IsSequenceSended()
		{
			return _sequenceSended;
		}

		private void RegisterSession(uint context)
		{
			RegisterSessionPacket registerPacket = new RegisterSessionPacket(UCMMObjectRequest.GetSenderContext(context));
			MemoryStream memstrm = new MemoryStream();
			registerPacket.Serialize(memstrm);
			_tcpCom.TransmitAsync(memstrm.ToArray(), 0, (int)memstrm.Length);
		}

		private void UnregisterSession()
		{
			UnRegisterSessionPacket unregisterPacket = new UnRegisterSessionPacket(SessionHandle);
			MemoryStream memstrm = new MemoryStream();
			unregisterPacket.Serialize(memstrm);
			// The Eot handler is detached before sending so that completion of the unregister
			// packet cannot arm the timeout.
			_tcpCom.Eot -= HandleTcpComEot;
			_tcpCom.TransmitAsync(memstrm.ToArray(), 0, (int)memstrm.Length);
			SessionHandle = 0;
			Finish();
		}

		private void HandleTcpComClosedByRemoteStation(object sender, ComChannelClosedEventArgs e)
		{
		}

		private void HandleTcpComEot(object sender, ComChannelEotResultEventArgs e)
		{
			// A failed send ends the sequence with TransmissionErr without unregistering, and
			// releases any waiter.
			if (!e.Result)
			{
				// Communication error
				Result = new UCMMComResult(UCMMComResultCode.TransmissionErr, e.Error);
				Finish();
				_eotCompleteEvent.Set();
				return;
			}
			// When the reply arrived before the send completed, no timeout is armed.
			if (!_dataReceived)
			{
				// Tout detection, the remote station hasn't sent a reply yet.
				// When a reply is hasn't received within the tout interval a tout will be raised.
				TriggerTout(RxToutms);
			}

			// Communication is ready to use again
			_eotCompleteEvent.Set();
		}

		private void HandleTcpComRxData(object sender, EventArgs e)
		{
			StopTout();
			_dataReceived = true;

			byte[] rxData = _tcpCom.Read();
			// The reply's sender context tells which request it answers; registration replies
			// carry RegSessionContext.
			uint replyContext = UCMMObjectRequest.GetSenderContext(UCMMObjectRequest.GetHeader(rxData).SenderContext);

			bool handled;
			bool success = HandleRxData(replyContext, rxData, out handled);
			if (handled && !success)
			{
				IsCommunicationReady();
				UnregisterSession();
			}
			// Until registration succeeds, only the registration reply itself is processed and
			// other replies are ignored.
			if (IsSequenceSended())
			{
				if (!handled)
				{
					// Replies the base did not handle go to the subclass. If no handler claims
					// one, a generic error is set; otherwise the subclass's Result stays.
					if (!HandleRxDataHook(replyContext, rxData, out handled))
					{
						if (!handled)
						{
							Result = new UCMMComResult(UCMMComResultCode.TransmissionErr, "No Data Handler available.");
						}
						IsCommunicationReady();
						UnregisterSession();
						return;
					}

					IsCommunicationReady();
					if (!DoRequest())
					{
						UnregisterSession();
					}
				}
				else
				{
					// Registration was accepted: wait for the send to complete, then issue the
					// first subclass request.
					IsCommunicationReady();
					if (!DoRequest())
					{
						UnregisterSession();
					}
				}
			}
		}

		private bool HandleRxData(uint replyContext, byte[] rxData, out bool handled)
		{
			handled = false;

			if (replyContext == RegSessionContext)
			{
				handled = true;
				try
				{
					MemoryStream memStrm = new MemoryStream(rxData);
					RegisterSessionPacket regRespPacket = new RegisterSessionPacket();
					regRespPacket.Deserialize(memStrm);
					// A non-success encapsulation status fails registration and ends the sequence.
					if (regRespPacket.Header.Status != EncapsulationStatus.Success)
					{
						Result = new UCMMComResult(UCMMComResultCode.EIPErr, "Encapsulation Header Status: " + regRespPacket.Header.Status);
						return false;
					}

					UCMMObjectRequest.GetSenderContext(regRespPacket.Header.SenderContext);

					SessionHandle = regRespPacket.Header.SessionHandle;

					_sequenceSended = true;
					return true;
				}
				catch (InvalidOperationException e)
				{
					Result = new UCMMComResult(UCMMComResultCode.EIPErr, e.Message);
					return false;
				}
				catch (IOException e)
				{
					Result = new UCMMComResult(UCMMComResultCode.EIPErr, e.Message);
					return false;
				}
				catch (Exception e)
				{
					Result = new UCMMComResult(UCMMComResultCode.EIPErr, e.Message);
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Runs on a timer thread. The increment blocks any re-arm, and the wait lets an in-flight
		/// send finish before unregistering.
		/// </summary>
		private void ToutTimer(object state)
		{
			// Only ensure the first tout, in case of various touts
			Interlocked.Increment(ref _toutRaised);

			// Stop the tout procedure
			StopTout();

			// Wait to finish the operation
			_eotCompleteEvent.WaitOne();

			Result = new UCMMComResult(UCMMComResultCode.ToutErr, "");
			UnregisterSession();
		}

		private void StopTout()
		{
			lock (_syncToutTimer)
			{
				_toutTimer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		private void TriggerTout(int toutIntervalms)
		{
			lock (_syncToutTimer)
			{
				if (_toutRaised > 0)
				{
					// Tout has already be raised.
					return;
				}
				// One-shot, because the period is infinite, so the timer fires at most once per
				// arming.
				_toutTimer.Change(toutIntervalms, Timeout.Infinite);
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)	// If disposing equals true dispose all managed resources.
				{
					if (_toutTimer != null)
					{
						_toutTimer.Dispose();
					}
				}
				_disposed = true;
			}
		}
	}
}
