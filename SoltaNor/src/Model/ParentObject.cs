using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Model
{
    /// <summary>
    /// A base object which can have children
    /// and which can act as a parent for any instance
    /// of the child type.
    /// </summary>
    /// <typeparam name="TSelf">The type of the self (derived class).</typeparam>
    /// <typeparam name="TChild">The type of the children.</typeparam>
    public abstract class ParentObject<TSelf, TChild> : ExtensibleObject<TSelf>, IParent<TSelf, TChild>
        where TSelf : class, IParent<TSelf, TChild>, IExtensible<TSelf>
        where TChild : class, IChild<TSelf, TChild>
    {
        private const string MAX_CHILD_ID_PERSISTENCE_NAME = "maxChildId";
        /// <summary>
        /// -1 makes the first automatic id 0.
        /// </summary>
        private const int MAX_CHILD_ID_DEFAULT_VALUE = -1;

        #region fields

        private readonly MyCollection children;

        private List<EventHandler<ChildEventArgs<TSelf, TChild>>> childAddedHandlers;
        private List<EventHandler<ChildEventArgs<TSelf, TChild>>> childRemovedHandlers;

        #endregion fields

        #region properties

        /// <summary>
        /// The constructor sets this to true. It controls automatic ids in BeforeAddChild, the id
        /// reset to -1 on removal, and whether maxChildId is stored.
        /// </summary>
        protected bool AutoChildId { get; set; }
        #endregion properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentObject{TSelf, TChild}" /> class.
        /// </summary>
        protected ParentObject()
        {
            children = new MyCollection(this);
            AutoChildId = true;
        }
        #endregion constructors

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected override void OnDisposing()
        {
            // dispose all children
            if (children != null)
            {
                // A copy is used because disposing a child may remove it from the list.
                TChild[] copyChildren = children.list.ToArray();
                foreach (TChild child in copyChildren)
                {
                    if (child is IDisposable disposable)
                        disposable.Dispose();
                }
            }

            base.OnDisposing();
        }
        #endregion IDisposable Members

        protected override void OnDirtyChanged()
        {
            // Only a clean state is pushed down to the children; becoming dirty is not.
            if (!Dirty && children != null)
            {
                foreach (TChild child in children)
                    child.Dirty = false;
            }

            base.OnDirtyChanged();
        }

        private void Child_DirtyChanged(object sender, EventArgs e)
        {
            var child = (TChild)sender;
            // Only a child turning dirty marks the parent. A child turning clean leaves the parent
            // dirty.
            if (child.Dirty)
                Dirty = true;
        }

        #region methods

        /// <summary>
        /// With AutoChildId, BeforeAddChild still increments maxChildId before the given id
        /// overwrites it. With max 4, adding id 2 sets max 5, so the next automatic id is 6.
        /// </summary>
        protected void AddChildWithId(TChild childToAdd, int id)
        {
            if (childToAdd == null)
                throw new ArgumentNullException(nameof(childToAdd));
            // Unlike Children.Add, this path rejects ids already in use.
            if (ContainsChildWithId(id))
                throw new ArgumentException(Resources.ParentObject_AddChildWithId_ChildWithGivenIdAllreadyExisting, nameof(childToAdd));

            // A veto makes this return silently, without an exception.
            if (!BeforeAddChild(childToAdd))
                return;
            childToAdd.Id = id;
            // maxChildId is kept at or above every explicit id so that later automatic ids cannot
            // clash. With max 3, adding id 10 makes the next automatic id 11.
            if (id > maxChildId)
                maxChildId = id;

            // The list is used directly so that BeforeAddChild does not run a second time through
            // MyCollection.Add.
            lock (children.list) children.list.Add(childToAdd);
            OnChildAdded(childToAdd);
        }

        /// <summary>
        /// Occurs after a child was added to this parent.
        /// </summary>
        public event EventHandler<ChildEventArgs<TSelf, TChild>> ChildAdded
        {
            add
            {
                if (childAddedHandlers == null)
                    childAddedHandlers = new List<EventHandler<ChildEventArgs<TSelf, TChild>>>();
                else if (childAddedHandlers.Contains(value))
                    return;

                childAddedHandlers.Add(value);
            }
            remove
            {
                // Removing an unknown handler is ignored.
                if (childAddedHandlers == null || !childAddedHandlers.Contains(value))
                    return;

                childAddedHandlers.Remove(value);
                if (childAddedHandlers.Count == 0)
                    childAddedHandlers = null;
            }
        }

        /// <summary>
        /// Called when adding a child to this parent.
        /// </summary>
        /// <param name="childToAdd">The child to add.</param>
        /// <seealso cref="OnChildAdded(TChild)"/>
        protected virtual bool BeforeAddChild(TChild childToAdd)
        {
            if (AutoChildId)
            {
                // Ids come from a counter and are never reused. After ids 0, 1 and 2, removing 1
                // still gives 3 next.
                maxChildId++;
                childToAdd.Id = maxChildId;
            }

            return true;
        }

        /// <summary>
        /// Called when a child was added to this parent.
        /// </summary>
        /// <param name="childToAdd">The added child.</param>
        protected virtual void OnChildAdded(TChild childToAdd)
        {
            // Parent is set before the name is made unique and before handlers run, so both see
            // the new parent.
            childToAdd.Parent = (TSelf)(object)this;

            ((IBaseObject)childToAdd).DirtyChanged += Child_DirtyChanged;
            childToAdd.MakeNameUnique(false);

            if (childAddedHandlers == null) return;

            var args = new ChildEventArgs<TSelf, TChild>((TSelf)(object)this, childToAdd);
            EventHandler<ChildEventArgs<TSelf, TChild>>[] handlers =
                childAddedHandlers.ToArray();
            foreach (EventHandler<ChildEventArgs<TSelf, TChild>> childAdd in handlers)
                childAdd(this, args);
        }

        /// <summary>
        /// Occurs after a child was removed from this parent.
        /// </summary>
        public event EventHandler<ChildEventArgs<TSelf, TChild>> ChildRemoved
        {
            add
            {
                if (childRemovedHandlers == null)
                    childRemovedHandlers = new List<EventHandler<ChildEventArgs<TSelf, TChild>>>();
                else if (childRemovedHandlers.Contains(value))
                    return;

                childRemovedHandlers.Add(value);
            }
            remove
            {
                if (childRemovedHandlers == null || !childRemovedHandlers.Contains(value))
                    return;

                childRemovedHandlers.Remove(value);
                if (childRemovedHandlers.Count == 0)
                    childRemovedHandlers = null;
            }
        }

        /// <summary>
        /// Called before removing a child.
        /// </summary>
        /// <param name="childToRemove">The child to remove.</param>
        /// <seealso cref="OnChildRemoved(TChild)"/>
        protected virtual bool BeforeRemoveChild(TChild childToRemove)
        {
            return true;
        }

        /// <summary>
        /// Called when a child was removed (detached) from this parent.
        /// </summary>
        /// <param name="childToRemove">The disconnected child (now without a parent).</param>
        protected virtual void OnChildRemoved(TChild childToRemove)
        {
            ((IBaseObject)childToRemove).DirtyChanged -= Child_DirtyChanged;
            childToRemove.Parent = null;
            // Without AutoChildId the removed child keeps its id.
            if (AutoChildId)
                childToRemove.Id = -1;

            if (childRemovedHandlers == null) return;

            var args = new ChildEventArgs<TSelf, TChild>((TSelf)(object)this, childToRemove);
            // A snapshot of the handlers, as for ChildAdded.
            EventHandler<ChildEventArgs<TSelf, TChild>>[] handlers =
                childRemovedHandlers.ToArray();
            foreach (EventHandler<ChildEventArgs<TSelf, TChild>> childRemove in handlers)
                childRemove(this, args);
        }

        /// <summary>
        /// Gets the children of this node.
        /// </summary>
        /// <value>The children.</value>
        public ICollection<TChild> Children => children;

        #endregion methods

        #region MyCollection

        /// <summary>
        /// Routes Add, Remove and Clear through the parent's hooks. The list is internal so that
        /// the parent can bypass them.
        /// </summary>
        private class MyCollection : ICollection<TChild>
        {
            #region fields

            internal readonly List<TChild> list;

            #endregion fields

            #region constructors

            private readonly ParentObject<TSelf, TChild> parentObject;

            public MyCollection(ParentObject<TSelf, TChild> parentObject)
            {
                list = [];
                this.parentObject = parentObject;
            }
            #endregion constructors

            #region Collection<IPort> Members

            public void Add(TChild item)
            {
                // Neither a repeated item nor an id clash is checked here; AddChildWithId is the
                // checked path.
                if (!parentObject.BeforeAddChild(item))
                    return;
                lock (list) list.Add(item);
                parentObject.OnChildAdded(item);
            }

            public bool Contains(TChild item) => list.Contains(item);

            public int Count => list.Count;

            public void CopyTo(TChild[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

            public bool Remove(TChild item)
            {
                // A veto returns false, the same as an item that was not found.
                if (!parentObject.BeforeRemoveChild(item))
                    return false;
                bool res;
                lock (list) res = list.Remove(item);
                // Removal handling runs only for an item that was actually removed.
                if (res)
                    parentObject.OnChildRemoved(item);
                return res;
            }

            public void Clear()
            {
                // Clear asks BeforeRemoveChild nothing and cannot be vetoed.
                TChild[] copy;
                // The list is emptied before the callbacks, so removal handlers already see an
                // empty collection.
                lock (list)
                {
                    copy = list.ToArray();
                    list.Clear();
                }
                if (copy.Length <= 0) return;

                foreach (TChild port in copy)
                    parentObject.OnChildRemoved(port);
            }

            public bool IsReadOnly => false;
            #endregion Collection<IPort> Members

            #region IEnumerable<IPort> Members

            public IEnumerator<TChild> GetEnumerator() => list.GetEnumerator();
            #endregion IEnumerable<TChild> Members

            #region IEnumerable interface

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => list.GetEnumerator();
            #endregion IEnumerable interface
        }

        #endregion MyCollection

        #region IParent<TSelf, TChild> Members


        /// <summary>
        /// A linear search that returns the first match, or null when none matches.
        /// </summary>
        public TChild this[int id]
        {
            get
            {
                foreach (TChild child in children)
                {
                    if (child.Id == id)
                        return child;
                }

                return null;
            }
        }

        public bool ContainsChildWithId(int id)
        {
            foreach (TChild child in children.list)
            {
                if (child.Id == id)
                    return true;
            }

            return false;
        }

        public TChild this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException(nameof(name));

                foreach (TChild child in children)
                {
                    // string.Equals is ordinal and case-sensitive. A child whose name is null
                    // never matches.
                    if (name.Equals(child.Name))
                        return child;
                }

                return null;
            }
        }

        public bool ContainsChildWithName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            foreach (TChild child in children.list)
            {
                if (name.Equals(child.Name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The copy is taken under the lock that adding and removing hold, so a worker thread
        /// never copies a list that another thread is shifting.
        /// </summary>
        public TChild[] ToArray()
        {
            lock (children.list) return children.list.ToArray();
        }

        /// <summary>
        /// Evaluated lazily over a copy of the list. Subtypes of T are included.
        /// </summary>
        public IEnumerable<T> GetChildrenByType<T>() where T : TChild
        {
            // A copy is enumerated: worker threads read the ports of a node while the editor or a
            // disposal adds and removes them.
            foreach (TChild child in ToArray())
            {
                if (typeof(T).IsAssignableFrom(child.GetType()))
                    yield return (T)child;
            }
        }

        public int CountChildrenByType(Type filterType)
        {
            if (filterType == null)
                throw new ArgumentNullException(nameof(filterType));

            int count = 0;
            foreach (TChild child in children.list)
            {
                if (filterType.IsAssignableFrom(child.GetType()))
                    count++;
            }

            return count;
        }
        #endregion

        #region IStorage Members

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // maxChildId is persisted only with automatic ids, which OnRestore mirrors.
            if (AutoChildId)
                pw.WriteProperty(MAX_CHILD_ID_PERSISTENCE_NAME, maxChildId);
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            if (AutoChildId)
                maxChildId = pr.ReadPropertyAsInt32(MAX_CHILD_ID_PERSISTENCE_NAME, MAX_CHILD_ID_DEFAULT_VALUE);
        }

        #endregion

        #region Id handling

        private int maxChildId = MAX_CHILD_ID_DEFAULT_VALUE;
        #endregion

    }



    #region IParent

    /// <summary>
    /// Specifies that a type can be the parent of another type.
    /// </summary>
    /// <typeparam name="TSelf">The type of the self (derived type).</typeparam>
    /// <typeparam name="TChild">The type of the children.</typeparam>
    public partial interface IParent<TSelf, TChild> : IExtensible<TSelf>
        where TSelf : class, IParent<TSelf, TChild>
        where TChild : class, IChild<TSelf, TChild>
    {
        /// <summary>
        /// Gets the child identified by the given ID.
        /// </summary>
        /// <value>The child.</value>
        /// <remarks>The indexer is required by
        /// persistence of children and VisualDataGraph.</remarks>
        TChild this[int id] { get; }

        /// <summary>
        /// Returns a value indicating whether this instance
        /// contains a child with a given id.
        /// </summary>
        /// <param name="id">The id to search for.</param>
        /// <returns><c>true</c> if there is a child
        /// with the given <paramref name="id" />;
        /// otherwise, <c>false</c>.</returns>
        bool ContainsChildWithId(int id);

        /// <summary>
        /// Gets the child with the given name.
        /// </summary>
        /// <value>The child.</value>
        /// <remarks>The indexer is required for VisualDataGraph.</remarks>
        TChild this[string name] { get; }

        /// <summary>
        /// Returns a value indicating whether this instance contains a child
        /// with a given name.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns><c>true</c> if there are children
        /// with the given <paramref name="name" />;
        /// otherwise, <c>false</c>.</returns>
        bool ContainsChildWithName(string name);

        /// <summary>
        /// Gets a copy of the list of children in a new array.
        /// </summary>
        /// <returns>A new array containing all children.
        /// Never <c>null</c> and Array.Length is equal to <see cref="ICollection{TChild}.Count"/>.</returns>
        TChild[] ToArray();

        /// <summary>
        /// Retrieves all the children that are of the given type <typeparamref name="T"/>
        /// or a super type from the children list.
        /// </summary>
        /// <typeparam name="T">The type of the children to filter.</typeparam>
        /// <returns>An enumeration of all children of the given type <typeparamref name="T"/>.
        /// The enumeration may be empty, but never <c>null</c>.</returns>
        IEnumerable<T> GetChildrenByType<T>()
            where T : TChild;

        /// <summary>
        /// Counts the children by the type.
        /// </summary>
        /// <param name="filterType">Type of the filter.</param>
        /// <returns>
        /// Amount of children of the specified type
        /// </returns>
        int CountChildrenByType(Type filterType);
    }



    #endregion
}
