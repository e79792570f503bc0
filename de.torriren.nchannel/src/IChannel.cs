/*
 * Channel contract. Start and Stop control the channel, and Send gives a message plus a
 * caller-chosen handle to one connection. The events report start failures, connection lifecycle,
 * health changes, received messages and per-handle transmission outcomes.
 */
using System;

namespace de.torriren.nchannel
{
	public interface IChannel
    {
		event EventHandler<ChannelErrorEventArgs> StartingFailed;

		event EventHandler<ConnectionEventArgs> ConnectionEstablished;
		
		event EventHandler<ConnectionEventArgs> ConnectionDestroyed;
		
		event EventHandler<ConnectionHealthEventArgs> ConnectionHealthChanged;
		
		event EventHandler<MessageEventArgs> MessageReceived;

		event EventHandler<TransmissionResultEventArgs> TransmissionResult;

		void Start();
		
		void Stop();

		bool IsStarted { get; }
		
		int ConnectionCount { get; }
		
		void Send(IConnection connection, object message, object transmissionHandle);
	}
}
