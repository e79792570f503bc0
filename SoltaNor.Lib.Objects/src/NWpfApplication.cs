/*
 * One-shot node that, on its first Work call, registers the WPF synchronization context with the
 * graph's thread manager and fires its trigger. Afterwards IsActivationRequired returns false and
 * Work returns at once.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Objects;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NWpfApplication : Node
    {
        private readonly TriggerOutPort triggerOP;
        private bool syncContextRegistered;

        public override bool IsActivationRequired {
            get { return !this.syncContextRegistered; }
        }

        public NWpfApplication()
        {
            triggerOP = new TriggerOutPort(this);
        }

        public override void Work()
        {
            if (this.syncContextRegistered)
                return;

            WpfSyncContext.Register(Graph.Runtime.ThreadManager);

            this.triggerOP.TriggerValid();
            this.syncContextRegistered = true; // register only once per Node
        }
    }
}
