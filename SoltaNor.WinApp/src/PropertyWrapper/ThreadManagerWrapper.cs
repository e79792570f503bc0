/*
 * Exposes an IThreadManager's thread settings as two grid-editable properties in the Configuration
 * category. Each get and set forwards directly to the wrapped manager, so changes apply to it at
 * once.
 */
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class ThreadManagerWrapper : AbstractWrapper
    {
        private readonly IThreadManager tm;

        public ThreadManagerWrapper(IThreadManager tm)
        {
            this.tm = tm;
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        public int MaxThreadCount
        {
            get
            {
                return tm.MaxThreadCount;
            }
            // The wrapper applies no range check, so zero or negative counts reach the manager
            // unchanged.
            set
            {
                tm.MaxThreadCount = value;
            }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        public bool UseMultiThreading
        {
            get
            {
                return tm.UseMultiThreading;
            }
            set
            {
                tm.UseMultiThreading = value;
            }
        }
    }
}
