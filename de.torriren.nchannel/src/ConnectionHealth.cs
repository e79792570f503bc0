using System;

namespace de.torriren.nchannel
{
  /// <summary>
  /// This class holds all values to assess the health status of a connection.
  /// </summary>
  public class ConnectionHealth
  {
    private bool isStreamAlive = false;
    private bool isClosed = false;
    private bool isDestroyed = false;

    /// <summary>
    /// This event is fired if some value of this health status holder changed.
    /// </summary>
    public event EventHandler<ConnectionHealthEventArgs> HealthChanged;

    /// <summary>
    /// Fires the HealthChanged event.
    /// </summary>
    private void OnHealthChanged()
    {
      // Copying the delegate first keeps a handler removed on another thread from leaving a null
      // between the check and the call.
      var evt = HealthChanged;
      if (evt != null) evt(this, new ConnectionHealthEventArgs(this));
    }

    /// <summary>
    /// Gets or sets the amount of times a stream creation failed.
    /// </summary>
    public long TotalStreamCreationFailures { get; internal set; }

    /// <summary>
    /// Holds the error interpretation of the stream creation failures.
    /// </summary>
    public ErrorHandlingProtocolState StreamCreationErrorProtocolState { get; private set; }

    /// <summary>
    /// Gets or sets the amount of timeouts that occurred.
    /// </summary>
    public long TotalTimeouts { get; internal set; }

    /// <summary>
    /// Holds the error interpretation of timeouts.
    /// </summary>
    public ErrorHandlingProtocolState TimeoutProtocolState { get; private set; }

    /// <summary>
    /// Gets or sets the amount of times a transmission was interrupted.
    /// </summary>
    public long TotalInterruptions { get; internal set; }

    /// <summary>
    /// Holds the error interpretation of interruptions of the transmission.
    /// </summary>
    public ErrorHandlingProtocolState InterruptionProtocolState { get; private set; }

    /// <summary>
    /// Gets or sets the amount of invalid receptions.
    /// </summary>
    public long InvalidReceptions { get; internal set; }

    /// <summary>
    /// Gets or sets whether the stream is alive, which means, it is possible to transmit blocks.
    /// </summary>
    public bool IsStreamAlive
    {
      get { return isStreamAlive; }
      internal set
      {
        // Fires HealthChanged only on a real change, so setting the same value again raises no
        // event.
        if (value == isStreamAlive) return;
        isStreamAlive = value;
        OnHealthChanged();
      }
    }

    /// <summary>
    /// Gets or sets whether the connection has been closed.
    /// </summary>
    public bool IsClosed
    {
      get { return isClosed; }
      internal set
      {
        if (value == isClosed) return;
        isClosed = value;
        OnHealthChanged();
      }
    }

    /// <summary>
    /// Gets or sets whether the connection has been destroyed.
    /// </summary>
    public bool IsDestroyed
    {
      get { return isDestroyed; }
      internal set
      {
        if (value == isDestroyed) return;
        isDestroyed = value;
        OnHealthChanged();
      }
    }

    /// <summary>
    /// Creates a ConnectionHealth object allowing health status evaluation on a specific connection.
    /// </summary>
    /// <param name="connection">is the connection whose health status shall be monitored.</param>
    public ConnectionHealth(IConnection connection)
    {
      this.Connection = connection;
      // The connection must not be null, and each protocol state takes its settings only once,
      // here at construction.
      var s = connection.Settings;
      StreamCreationErrorProtocolState = new ErrorHandlingProtocolState(s.StreamCreationErrorProtocol);
      StreamCreationErrorProtocolState.ValueChanged += ProtocolStateValueChanged;
      TimeoutProtocolState = new ErrorHandlingProtocolState(s.TimeoutProtocol);
      TimeoutProtocolState.ValueChanged += ProtocolStateValueChanged;
      InterruptionProtocolState = new ErrorHandlingProtocolState(s.InterruptionProtocol);
      InterruptionProtocolState.ValueChanged += ProtocolStateValueChanged;
    }

    /// <summary>
    /// Protocol state changes reach HealthChanged, but the Total* counters and InvalidReceptions
    /// raise no event when set.
    /// </summary>
    private void ProtocolStateValueChanged(object sender, EventArgs e)
    {
      OnHealthChanged();
    }

    /// <summary>
    /// A value between 0 (very healthy) and 1 (dead).
    /// </summary>
    /// <remarks>
    /// <para>This value is computed as a weighted average of the values of the properties
    /// <see cref="TimeoutProtocolState" />, <see cref="InterruptionProtocolState" />
    /// and <see cref="StreamCreationErrorProtocolState" />.
    /// Their priority ranges from low to high.</para>
    /// <para>In detail the weighted values are computed as following.
    /// The weights are summarized in an upper triangular matrix.</para>
    /// <pre>
    ///       |   timeout | interruption | sc-error
    /// -------------------------------------------
    ///   to  |     0.4   |     0.2      |    0.4
    /// iter  |           |     0.5      |    0.5
    /// sc-er |           |              |    1
    /// </pre>
    /// </remarks>
    public float HealthValue
    {
      get
      {
        // A destroyed connection counts as dead whatever its other values are.
        if (IsDestroyed) return 1;

        // While the stream is alive only timeouts count, so the value stays at or below 0.4 if the
        // timeout state stays within 0..1.
        if (IsStreamAlive)
        {
          return TimeoutProtocolState.Value * 0.4f;
        }

        // With states in 0..1 a dead stream scores between 0.4 and 1. Interruption 0.5 and
        // creation errors 0.5 give 0.4 + 0.25 + 0.35 * 0.5 = 0.825.
        var interruption = InterruptionProtocolState.Value * 0.5f;
        return 0.4f + interruption + (0.6f - interruption) * StreamCreationErrorProtocolState.Value;
      }
    }

    /// <summary>
    /// Gets the corresponding connection.
    /// </summary>
    public IConnection Connection { get; private set; }
  }
}
