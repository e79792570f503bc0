using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core.Nodes {
    /// <summary>
    ///   A marker node that represents and carries a state that can be
    ///   modified by the user. Other nodes can check this state and change
    ///   their behavior accordingly. In other words, it is a node that
    ///   gives the user the ability to pass extenal (GUI) information to a
    ///   graph.
    /// </summary>
    [StaticNodeInfo(typeof (NFlag), "GetNodeInfo")]
    public class NFlag : Node, IFlag {
        public static NodeInfoAttribute GetNodeInfo() {
            return new NodeInfoAttribute(
                SoltaNor.Properties.Resources.NFlag_Caption,
                SoltaNor.Properties.Resources.NodeGroup_System,
                SoltaNor.Properties.Resources.NFlag_Description
                );
        }

        /// <summary>
        /// Shared by all flags in the process, so default names keep counting across graphs. For
        /// example, 12 gives "Flag_0012" and 12345 gives "Flag_12345".
        /// </summary>
        private static int globalFlagCnt;
        private string name;
        private TokenState state;
        private readonly InPort nameIP;
        private readonly InPort flagIP;

        public NFlag() {
            IsParallelizable = false;

            nameIP = new InPort(this, "name", typeof (string));
            // Without a queue only the latest name or flag value is kept.
            nameIP.CanHaveQueue = false;

            flagIP = new InPort(this, "flag");
            flagIP.CanHaveQueue = false;
        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            nameIP.UpdateToken(
                new Token(
                    string.Format("Flag_{0:0000}", ++globalFlagCnt)
                    )
                );
            flagIP.UpdateToken(new Token(TokenState.NotSet));
        }

        /// <summary>
        ///   If the user changed the name, or the flag, it copies the value
        ///   to its instance members.
        /// </summary>
        public override void Work() {
            // Invalid tokens keep the previous name. A valid non-string value sets the name to
            // null because of the "as" cast.
            if (nameIP.IsCurrentTokenNew && nameIP.CurrentTokenState == TokenState.Valid) {
                name = nameIP.CurrentTokenValue as string;
            }

            if (flagIP.IsCurrentTokenNew) {
                TokenState newState = flagIP.CurrentTokenState;
                // The graph is notified only when the state actually differs from the last one
                // seen.
                if (state != newState) {
                    //only notify graph if there was a change
                    state = newState;
                    if (Graph != null) {
                        Graph.NotifyGraphFlagChanged(this);
                    }
                }
            }
        }

        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);

            // Only the name is persisted, and it may be null if no valid name token was seen. The
            // flag state is not written.
            pw.WriteProperty("name", name);
        }

        public override void OnRestore(IPropertyReader pr) {
            base.OnRestore(pr);

            // The restored name goes through the name port, so the name field is updated only when
            // Work next handles that token.
            if (pr.ContainsProperty("name")) {
                nameIP.UpdateToken(
                    new Token(
                        pr.ReadPropertyAsString("name", name)
                        )
                    );
            }
        }

        public string FlagName {
            get { return name; }
        }

        public TokenState FlagState {
            get { return state; }
        }
    }
}
