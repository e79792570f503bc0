/*
 * One-shot node that, on its first Work call, registers the Windows Forms synchronization context
 * with the graph's thread manager and fires its trigger once. After that, IsActivationRequired
 * returns false and later Work calls return at once.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Objects;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NWinFormsApplication : Node
    {
        private readonly TriggerOutPort triggerOP;
        private bool syncContextRegistered;

        public override bool IsActivationRequired
        {
            get
            {
                return !this.syncContextRegistered;
            }
        }

        public NWinFormsApplication()
        {
            triggerOP = new TriggerOutPort(this);
        }

        public override void Work()
        {
            if (this.syncContextRegistered)
                return;

            WindowsFormsSyncContext.Register(Graph.Runtime.ThreadManager);

            this.triggerOP.TriggerValid();
            this.syncContextRegistered = true; // register only once per Node
        }
    }
}
