using SoltaNor.Core;

namespace SoltaNor.Service
{
    /// <summary>
    /// message creation node for debugging
    /// </summary>
    class NOutTest : Node
    {
        /// <summary>
        /// default constructor
        /// </summary>
        internal NOutTest()
        {
            // The port receives this node as its owner. No reference to it is kept in this class.
            new OutPort(this, "out", typeof(string));
        }

        /// <summary>
        /// unused
        /// </summary>
        public override void Work()
        {
        }
    }
}
