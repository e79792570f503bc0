/*
 * Gives an extensible object a typed parent link: setting Parent marks the object dirty and raises
 * ParentChanged, MakeNameUnique checks the name against the parent's children, and disposing
 * removes the object from the parent's Children before the base class detaches extensions and
 * raises Disposing.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Model
{
    public abstract class ChildObject<TParent, TSelf> : ExtensibleObject<TSelf>, IChild<TParent, TSelf>
        where TParent : class, IParent<TParent, TSelf>
        where TSelf : class, IChild<TParent, TSelf>, IExtensible<TSelf>
    {
        #region Fields

        private TParent parent;
        private List<EventHandler> parentHandlers = null;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the parent of this child.
        /// </summary>
        public TParent Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Reference comparison, so assigning the same parent again neither marks the
                // object dirty nor raises ParentChanged.
                if (object.ReferenceEquals(parent, value)) return;
                parent = value;
                #region Update Dirty State

                Dirty = true;

                #endregion Update Dirty State
                OnParentChanged();
            }
        }
        #region Events

        public event EventHandler ParentChanged
        {
            add
            {
                // A handler is stored at most once; the list is created on first subscription and
                // dropped when the last handler leaves, so null means no subscribers.
                if (parentHandlers == null)
                    parentHandlers = new List<EventHandler>();
                else if (parentHandlers.Contains(value))
                    return;

                parentHandlers.Add(value);
            }
            remove
            {
                if (parentHandlers == null || !parentHandlers.Contains(value))
                    return;

                parentHandlers.Remove(value);
                if (parentHandlers.Count == 0)
                    parentHandlers = null;
            }
        }

        protected virtual void OnParentChanged()
        {
            if (parentHandlers == null)
                return;

            // Handlers run on a copy, so one may unsubscribe while the event is raised.
            EventHandler[] evHandlers = parentHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }

        #endregion Events
        #endregion Properties

        #region Methods

        public void MakeNameUnique(bool forceDefaultName)
        {
            if (forceDefaultName)
                Name = NameDefaultValue;
            // With forceDefaultName the name is reset and always rewritten via its Id; otherwise
            // it is rewritten only when it equals the default or IsUnique finds a clash among
            // Parent.Children.
            if (forceDefaultName || Name.Equals(NameDefaultValue) || !IdentificationHelper.IsUnique<TSelf>((TSelf)(object)this, Parent.Children))
                IdentificationHelper.MakeNameUniqueWithId(this);
        }

        #region OVERRIDE: OnDisposing

        /// <summary>
        /// Removal from the parent precedes base.OnDisposing, so Disposing handlers no longer find
        /// this object in Parent.Children; the Parent property is not cleared here.
        /// </summary>
        protected override void OnDisposing()
        {
            
            // Detach from parent
            if (Parent!=null) Parent.Children.Remove((TSelf)(object)this);

            base.OnDisposing();
        }

        #endregion OVERRIDE: OnDisposing

        #endregion Methods
    }
}
