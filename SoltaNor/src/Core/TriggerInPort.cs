namespace SoltaNor.Core
{
    /// <summary>
    /// special <see cref="InPort" /> which handles trigger events.
    /// </summary>
    public class TriggerInPort : InPort
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerInPort" /> class.
        /// </summary>
        /// <param name="parent">The parent node (<see cref="IPort.Parent" />).</param>
        /// <param name="name">The name (<see cref="IPort.Name" />).</param>
        public TriggerInPort(INode parent, string name) : base(parent, name) => IsMandatory = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerInPort" /> class
        /// with the standard name "triggerIn".
        /// </summary>
        /// <param name="parent">The parent node (<see cref="IPort.Parent" />).</param>
        public TriggerInPort(INode parent) : base(parent, "triggerIn") => IsMandatory = false;

        /// <summary>
        /// Gets a value indicating whether node working is allowed.
        /// </summary>
        /// <value>
        /// <code>false</code> if node working should be stopped, otherwise <code>true</code>.
        /// </value>
        public bool IsWorkingAllowed => !IsConnected || (IsCurrentTokenNew && CurrentTokenState > TokenState.NotSet);
    }
}
