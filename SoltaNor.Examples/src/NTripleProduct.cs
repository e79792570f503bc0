/*
 * Multiplies the values on ports a, b and c and sends the product on result; because these are
 * doubles, an overflow gives infinity and any NaN input gives NaN.
 */
using SoltaNor.Core;
using SoltaNor.Examples.Properties;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Examples
{
    [ResourceNodeInfoAttribute("Examples")]
    public class NTripleProduct : Node
    {
        [InPort("a")]
        public double A { get; set; }

        [InPort("b")]
        public double B { get; set; }

        [InPort("c")]
        public double C { get; set; }

        [OutPort("result")]
        public OutPortHandler<double> Result;

        public override void Work()
        {
            Send(Result, A * B * C);
        }
    }
}
