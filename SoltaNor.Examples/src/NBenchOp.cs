/*
 * Adds the values on ports a and b and sends the sum on result; Operation is static and uses no
 * node state, so it can be called on its own.
 */
using SoltaNor.Core;
using SoltaNor.Examples.Properties;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Examples
{
    [ResourceNodeInfoAttribute("Benchmark")]
    public class NBenchOp : Node
    {
        [InPort("a")]
        public int OpA;
        
        [InPort("b")]
        public int OpB;

        [OutPort("result")]
        public OutPortHandler<int> Result;

        public override void Work()
        {
            Send(Result, Operation(OpA, OpB));
        }

        public static int Operation(int a, int b)
        {
            return a + b;
        }
    }
}
