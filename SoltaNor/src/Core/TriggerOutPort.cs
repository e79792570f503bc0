namespace SoltaNor.Core
{
    /// <summary>
    /// special <see cref="OutPort" /> which handles trigger events.
    /// </summary>
    public class TriggerOutPort : OutPort
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerOutPort" /> class.
        /// </summary>
        /// <param name="parent">The parent node (<see cref="Port.Parent" />).</param>
        /// <param name="name">The name (<see cref="Port.Name" />).</param>
        public TriggerOutPort(INode parent, string name) : base(parent, name, typeof(ControlTrigger))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerOutPort" /> class
        /// with the standard name "triggerOut".
        /// </summary>
        /// <param name="parent">The parent node (<see cref="Port.Parent" />).</param>
        public TriggerOutPort(INode parent) : base(parent, "triggerOut", typeof(ControlTrigger))
        {
        }

        /// <summary>
        /// Triggers this port.
        /// This has the same behaviour as <see cref="OutPort.UpdateToken(Token)" />;
        /// passing a copy of the token to all connected <see cref="InPort" />s.
        /// </summary>
        public void TriggerValid() => UpdateToken(new Token(ControlTrigger.Instance, TokenState.Valid));

        /// <summary>
        /// Triggers with stream invalid state.
        /// </summary>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void TriggerInvalid(Stream stream, long index) => UpdateToken(new Token(ControlTrigger.Instance, TokenState.Invalid, stream, index));

        /// <summary>
        /// Triggers as Invalid.
        /// </summary>
        public void TriggerInvalid() => UpdateToken(new Token(ControlTrigger.Instance, TokenState.Invalid));

        /// <summary>
        /// Triggers with stream valid state.
        /// </summary>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void TriggerValid(Stream stream, long index) => UpdateToken(new Token(ControlTrigger.Instance, TokenState.Valid, stream, index));

        /// <summary>
        /// Triggers with the minimal state, stream and index of the given token set.
        /// </summary>
        /// <param name="ts">The token set.</param>
        public void Trigger(TokenSet ts) => UpdateToken(new Token(ControlTrigger.Instance, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet));
    }
}
