/*
 * Times repeated rounds of a benchmark. A start token starts a stopwatch and sends a value on
 * startValue. Each result token that arrives while running counts one round and sends the next
 * value. After Rounds rounds, the elapsed seconds go out on timeSpan. A reset token zeroes the
 * count and stopwatch and marks both outputs not set.
 */
using SoltaNor.Core;
using System;
using System.Windows.Forms;
using SoltaNor.Examples.Properties;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Examples
{
    [ResourceNodeInfoAttribute("Benchmark")]
    public class NBench: Node
    {
        [InPort("triggerStart")]
        public object TriggerStart;
        [InPort("triggerReset")]
        public object TriggerReset;
        [InPort("rounds")]
        public int Rounds;
        [InPort("result")]
        public object Result;


        [OutPort("startValue")]
        public OutPortHandler<int> StartValue;
        [OutPort("timeSpan")]
        public OutPortHandler<double> TimeSpan;

        private readonly System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        private bool running;
        private int cnt;

        public override  void Work()
        {
            // Reset is checked before start, so when both tokens are new in one Work call the
            // stopwatch is zeroed first and then started.
            if (((InPort)this["triggerReset"]).IsCurrentTokenNew)
            {
                cnt = 0;
                watch.Reset();
                SendNotSet(TimeSpan);
                SendNotSet(StartValue);
            }
            if (((InPort)this["triggerStart"]).IsCurrentTokenNew)
            {
                running = true;
                watch.Start();
                Send(StartValue, 42);
            }
            if (running && ((InPort)this["result"]).IsCurrentTokenNew)
            {
                cnt++;
                // With Rounds = 3, the third result makes cnt 3 and ends the run; a Rounds of zero
                // or less ends it on the first result.
                if (cnt >= Rounds)
                {
                    watch.Stop();
                    Send(TimeSpan, watch.Elapsed.TotalSeconds);
                    running = false;
                }
                else
                    Send(StartValue, 12);
            }
        }
    }
}
