using System;
using System.Collections.Generic;

namespace SoltaNor.Model
{
    /// <summary>
    /// Defines a child object a part of a hierarchy. A hierarchy object has a parent and can have children.
    /// </summary>
    /// <typeparam name="TParent">Because of the tight coupling of parent and children, this is always the parent type.</typeparam>
    public abstract class HierarchyObject<TParent, TSelf, TChild>
        : ParentObject<TSelf, TChild>, IChild<TParent, TSelf>
        where TParent : class, IParent<TParent, TSelf>
        where TSelf : class, IParent<TSelf, TChild>, IChild<TParent, TSelf>, IExtensible<TSelf>
        where TChild : class, IChild<TSelf, TChild>
    {
        #region Fields

        private TParent parent;
        private List<EventHandler> parentHandlers;

        #endregion

        #region IChild<TParent,TSelf> Implementation

        public TParent Parent
        {
            get { return parent; }
            set
            {
                // Assigning the current parent again neither marks the object dirty nor raises
                // ParentChanged.
                if (parent != value)
                {
                    parent = value;
                    Dirty = true;
                    OnParentChanged();
                }
            }
        }

        public event EventHandler ParentChanged
        {
            add
            {
                // The list is created on first subscription. Adding the same delegate twice is
                // ignored, so each handler runs at most once per change.
                if (parentHandlers == null) parentHandlers = new List<EventHandler>();
                else if (parentHandlers.Contains(value)) return;
                parentHandlers.Add(value);
            }
            remove
            {
                if (parentHandlers == null || !parentHandlers.Contains(value)) return;
                parentHandlers.Remove(value);
                // The list is dropped once it is empty, so OnParentChanged returns early when
                // nobody listens.
                if (parentHandlers.Count == 0) parentHandlers = null;
            }
        }

        protected virtual void OnParentChanged()
        {
            if (parentHandlers == null) return;
            // Handlers run from a copy, so a handler may unsubscribe during the call without
            // breaking the loop.
            EventHandler[] handlers = parentHandlers.ToArray();
            foreach (var handler in handlers) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Makes the name of this object unique in the parent's list of children.
        /// </summary>
        /// <param name="forceDefaultName">Specifies whether to assign the default name, regardless whether it's unique.</param>
        public void MakeNameUnique(bool forceDefaultName)
        {
            if (forceDefaultName)
            {
                Name = NameDefaultValue;
            }

            // Parent and Name must be non-null here. The default name always gets an id suffix,
            // even when it is unique.
            if (forceDefaultName || Name.Equals(NameDefaultValue) || !IdentificationHelper.IsUnique(this as TSelf, Parent.Children))
            {
                IdentificationHelper.MakeNameUniqueWithId(this);
            }
        }

        #endregion

        protected override void OnDisposing()
        {
            if (Parent!=null)
            {
                // The object leaves its parent's children before the base disposal runs.
                Parent.Children.Remove(this as TSelf);
            }
            base.OnDisposing();
        }

    }
}
