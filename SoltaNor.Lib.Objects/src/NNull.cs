/*
 * Source node with one output port that holds a valid null token; Work does nothing. The token is
 * set when port defaults are initialized and set again after restore, so a loaded graph sees the
 * port valid and null.
 */
using SoltaNor.Core;
using SoltaNor.Persistence;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NNull : Node
    {
        private readonly OutPort nullOp;

        /// <summary>
        /// Initializes a new instance of the <see cref="NNull"/> class.
        /// </summary>
        public NNull()
        {
            nullOp = new OutPort(this, "null", typeof(object));
        }

        public override void OnInitPortDefaults()
        {
            nullOp.UpdateToken(null, TokenState.Valid);
        }

        public override void Work()
        {
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            // restore initial configuration
            OnInitPortDefaults();
        }
    }
}
