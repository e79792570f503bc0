/*
 * Event data pairing a parent with the child concerned; both values are set at construction and
 * are read-only afterwards.
 */
using System;

namespace SoltaNor.Model
{
    public class ChildEventArgs<TParent, TChild> : EventArgs 
    {
        public TChild Child { get; private set; }
        public TParent Parent { get; private set; }

        public ChildEventArgs(TParent parent, TChild child)
        {
            Parent = parent;
            Child = child;
        }        
    }
}
