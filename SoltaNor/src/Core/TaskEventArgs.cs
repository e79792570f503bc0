/*
 * Event data that pairs a string id with a Thread, both fixed by the constructor and exposed
 * through read-only properties.
 */
using System;
using System.Threading;

namespace SoltaNor.Core
{
    public class TaskEventArgs : EventArgs
    {
        private readonly Thread thread;
        private readonly string id;

        public TaskEventArgs(string id, Thread thread)
        {
            this.thread = thread;
            this.id = id;
        }

        public Thread Thread
        {
            get
            {
                return thread;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
        }
    }
}
