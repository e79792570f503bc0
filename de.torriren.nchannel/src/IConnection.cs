/*
 * Read-only view of one connection: its name, owning channel, settings, health, disposal state,
 * and events for its messages and transmission results.
 */
using System;

namespace de.torriren.nchannel
{
	public interface IConnection
    {
		string Name { get; }

		ChannelBase Channel { get; }
		
		ConnectionSettings Settings { get; }
		
		ConnectionHealth Health { get; }

		bool IsDisposed { get; }

		event EventHandler<TransmissionResultEventArgs> TransmissionResult;
		
		event EventHandler<MessageEventArgs> MessageReceived;
	}
}
