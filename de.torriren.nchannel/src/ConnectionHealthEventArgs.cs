/*
 * Captures a snapshot of a ConnectionHealth in read-only properties when the args are built. The
 * bool and float values are copied, so later health changes don't alter an event already raised.
 */
using System;

namespace de.torriren.nchannel
{
	[Serializable()]
	public class ConnectionHealthEventArgs: EventArgs
    {
        public IConnection Connection { get; private set; }
		
		public bool IsDestroyed { get; private set; }
		
		public bool IsClosed { get; private set; }
		
		public bool IsStreamAlive { get; private set; }
		
		/// <summary>
		/// Value is the health's HealthValue. The three State properties below take the Value of
		/// the stream-creation-error, timeout and interruption protocol states.
		/// </summary>
		public float Value { get; private set; }
		
		public float StreamCreationErrorState { get ; private set; }
		
		public float TimeoutState { get; private set; }
		
		public float InterruptionState { get; private set; }
		
		public ConnectionHealthEventArgs(ConnectionHealth health)
        {
			this.Connection = health.Connection;
			IsDestroyed = health.IsDestroyed;
			IsClosed = health.IsClosed;
			IsStreamAlive  = health.IsStreamAlive;
			Value = health.HealthValue;
			StreamCreationErrorState = health.StreamCreationErrorProtocolState.Value;
			TimeoutState = health.TimeoutProtocolState.Value;
			InterruptionState = health.InterruptionProtocolState.Value;
		}
	}
}
