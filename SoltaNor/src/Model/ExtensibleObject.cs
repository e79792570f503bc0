/*
 * Keeps a per-object registry of extensions keyed by their Id, with attach, lookup and detach,
 * plus a one-shot disposal sequence. AttachExtension rejects a duplicate Id and DetachExtension
 * removes by Id. Lookups either run the BeforeUseExtension hook first, letting a subclass prepare
 * extensions on demand, or read only what is already loaded. Dispose runs OnDisposing, which
 * detaches every extension and raises Disposing, then detaches anything still attached and marks
 * the object disposed so later calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Properties;

namespace SoltaNor.Model
{
    public abstract class ExtensibleObject<TSelf>:BaseObject, IExtensible<TSelf> where TSelf:class, IExtensible<TSelf>
    {
        #region Fields

        /// <summary>
        /// Created lazily on first attach; null means no extensions, and every reader checks for
        /// that.
        /// </summary>
        private Dictionary<string, IExtension<TSelf>> extensions;
        private volatile bool isDisposed;
        private List<EventHandler> disposingHandlers = null;

        #endregion Fields

        #region Methods

        public void AttachExtension(IExtension<TSelf> extension)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");

            if (extensions == null) 
                extensions = new Dictionary<string, IExtension<TSelf>>();
            bool successful = false;
            // On a duplicate Id the stored extension stays and AfterAttaching is not called; the
            // failure goes to OnAttachExtension instead. The entry is added before AfterAttaching,
            // so the extension already finds itself registered.
            if (!IsExtensionLoaded(extension.Id))
            {
                extensions.Add(extension.Id, extension);
                extension.AfterAttaching((TSelf)(object)this);
                successful = true;
            }
            OnAttachExtension(extension, successful);
        }

        /// <summary>
        /// Receives every attach attempt; the base throws on a duplicate Id, so an override that
        /// skips the base turns a duplicate into a silent no-op.
        /// </summary>
        protected virtual void OnAttachExtension(IExtension<TSelf> extension, bool successful)
        {
            if (!successful)
                throw new ArgumentException(string.Format(Resources.ExtensibleObject_AttachExtension_ID_Allready_In_Use, extension.Id), "extension");
        }

        public void DetachExtension(IExtension<TSelf> extension)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");

            // Lookup is by Id only: an unknown Id does nothing, and the entry removed is whatever
            // is stored under extension.Id.
            if (extensions == null || !extensions.ContainsKey(extension.Id))
                return;

            // The hook runs while the extension is still registered; AfterDetaching follows after
            // removal.
            OnDetachExtension(extension);

            extensions.Remove(extension.Id);
            extension.AfterDetaching((TSelf)(object)this);
        }

        protected virtual void OnDetachExtension(IExtension<TSelf> extension)
        {
        }

        /// <summary>
        /// Methode wird aufgerufen, bevor eine Extension über ihre Kennung abgefragt wird.
        /// </summary>
        /// <param name="extId"></param>
        protected virtual void BeforeUseExtension(string extId)
        {
        }

        /// <summary>
        /// Methode wird aufgerufen, bevor Extensions über ihren Typ abgefragt werden.
        /// </summary>
        /// <param name="extType"></param>
        protected virtual void BeforeUseExtension(Type extType)
        {
        }

        #endregion Methods

        #region IExtensible<TSelf> Members

        public bool IsExtensionSupported(string extId)
        {
            if (extId == null)
                throw new ArgumentNullException("extId");

            // Unlike IsExtensionLoaded, this runs the BeforeUseExtension hook first, so a subclass
            // may attach the extension before the check.
            BeforeUseExtension(extId);

            return extensions != null && extensions.ContainsKey(extId);
        }

        public bool IsExtensionLoaded(string extId)
        {
            if (extId == null)
                throw new ArgumentNullException("extId");

            return extensions != null && extensions.ContainsKey(extId);
        }

        public IExtension<TSelf> GetExtension(string extId)
        {
            if (extId == null)
                throw new ArgumentNullException("extId");

            // Going through IsExtensionSupported runs the hook; GetLoadedExtension skips it but
            // throws the same ArgumentException for an absent Id.
            if (!IsExtensionSupported(extId))
                throw new ArgumentException(string.Format(Resources.ExtensibleObject_GetExtension_ExtensionWithGivenIdNotFound, extId), "extId");

            return extensions[extId];
        }

        public IExtension<TSelf> GetLoadedExtension(string extId)
        {
            if (extId == null)
                throw new ArgumentNullException("extId");

            IExtension<TSelf> extension;
            if (extensions != null && extensions.TryGetValue(extId, out extension))
                return extension;

            throw new ArgumentException(string.Format(Resources.ExtensibleObject_GetExtension_ExtensionWithGivenIdNotFound, extId), "extId");
        }

        /// <summary>
        /// As an iterator, the null check and the hook run only when enumeration starts, not at the
        /// call.
        /// </summary>
        public IEnumerable<IExtension<TSelf>> GetExtensions(Type extType)
        {
            if (extType == null)
                throw new ArgumentNullException("extType");

            BeforeUseExtension(extType);

            if (extensions == null)
                yield break;

            // Iterates a copy, so attaching or detaching meanwhile does not break enumeration;
            // IsAssignableFrom lets subclasses and implementers of extType match.
            foreach (var extension in new List<IExtension<TSelf>>(extensions.Values))
                if (extType.IsAssignableFrom(extension.GetType()))
                    yield return extension;
        }

        public IEnumerable<IExtension<TSelf>> GetAllAttachedExtensions()
        {
            if (extensions == null) return new IExtension<TSelf>[0];
            // Returns the dictionary's live Values view, which follows later attaches and detaches
            // and must not be enumerated while they happen.
            return extensions.Values;
        }

        public bool IsDisposed
        {
            get
            {
                return isDisposed;
            }
            private set
            {
                isDisposed = value;
            }
        }

        public event EventHandler Disposing
        {
            add
            {
                if (disposingHandlers == null)
                    disposingHandlers = new List<EventHandler>();
                else if (disposingHandlers.Contains(value))
                    return;

                disposingHandlers.Add(value);
            }
            remove
            {
                if (disposingHandlers == null || !disposingHandlers.Contains(value))
                    return;

                disposingHandlers.Remove(value);
                if (disposingHandlers.Count == 0)
                    disposingHandlers = null;
            }
        }

        protected virtual void OnDisposing()
        {
            
            // Detach all extensions
            if (extensions!=null)
            {
                // A copy is needed because DetachExtension removes entries from the dictionary.
                var list = new List<IExtension<TSelf>>(extensions.Values);
                foreach (var extension in list) DetachExtension(extension);
            }


            //
            // Event handlers
            //
            if (disposingHandlers == null)
                return;

            EventHandler[] evHandlers = disposingHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (IsDisposed)
                return;

            OnDisposing();

            // Detach all extensions
            if (extensions != null)
            {
                var list = new List<IExtension<TSelf>>(extensions.Values);
                // Detaches whatever OnDisposing left, such as extensions added by a Disposing
                // handler, or all of them when an override skips the base.
                foreach (var extension in list) DetachExtension(extension);
            }

            // Set only at the end, so IsDisposed is still false inside Disposing handlers.
            IsDisposed = true;
        }

        #endregion IDisposable Members
    }
}
