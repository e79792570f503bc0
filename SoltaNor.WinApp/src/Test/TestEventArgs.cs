using System;

namespace SoltaNor.Test
{
    /// <summary>
    /// One event of the test bench: the test case, the node type under test, the kind of message
    /// and, for a failure, the exception that caused it.
    /// </summary>
    public class TestEventArgs : EventArgs
    {
        public TestEventArgs(string testName, Type nodeType, TestEventTyp eventType, string message, Exception exception)
        {
            TestName = testName;
            NodeType = nodeType;
            EventType = eventType;
            Message = message;
            Exception = exception;
        }

        public string TestName { get; private set; }

        public Type NodeType { get; private set; }

        public TestEventTyp EventType { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}
