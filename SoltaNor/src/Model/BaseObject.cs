using System;
using System.Collections.Generic;
using SoltaNor.Persistence;
using System.Diagnostics;

namespace SoltaNor.Model
{
    /// <summary>
    /// Klasse eines IBaseObject
    /// </summary>
    /// Die Klasse implementiert die Schnittstelle IBaseObject.
    /// 
    /// Die Klasse implementiert die Schnittstelle IStorable.
    /// 
    /// Die Klasse stellt Ereignisquellen für folgende Ereignisse bereit:
    /// - IdChanged
    /// - NameChanged
    /// - DescriptionChanged
    /// - DirtyChanged
    public class BaseObject : IBaseObject
    {
        /// <summary>
        /// ID-Name der StorageProperties für den Identifikator.
        /// </summary>
        private const string ID_PERSISTENCE_NAME = "id";

        /// <summary>
        /// ID-Name der StorageProperties für den Namen.
        /// </summary>
        private const string NAME_PERSISTENCE_NAME = "name";

        /// <summary>
        /// ID-Name der StorageProperties für die Beschreibung.
        /// </summary>
        private const string DESCRIPTION_PERSISTENCE_NAME = "description";

        #region Property Objects

        private int id;
        private List<EventHandler> idHandlers;

        private string name;
        private List<EventHandler> nameHandlers;

        private string description;
        private List<EventHandler> descriptionHandlers;

        private bool dirty;
        private List<EventHandler> dirtyHandlers;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Erstellt eine neue Instanz.
        /// </summary>
        /// <remarks>
        /// <para>Ordnet der Eigenschaft 
        /// <see cref="BaseObject.Id"/> 
        /// den Wert von <see cref="BaseObject.IdDefaultValue"/> zu.</para>
        /// <para>Ordnet der Eigenschaft 
        /// <see cref="BaseObject.Name"/> 
        /// den Wert von <see cref="BaseObject.NameDefaultValue"/> zu.</para>
        /// <para>Ordnet der Eigenschaft 
        /// <see cref="BaseObject.Description"/> 
        /// den Wert von <see cref="BaseObject.DescriptionDefaultValue"/> zu.</para>
        /// <para>Ordnet der Eigenschaft 
        /// <see cref="BaseObject.Dirty"/> 
        /// als Wert false vom Typ bool 
        /// zu.</para>
        /// </remarks>
        public BaseObject()
        {
            // Every setter runs, so a subclass's IsIdValid, IsNameValid or IsDescriptionValid
            // override is called from here before the subclass constructor body has run; the
            // defaults must pass those checks or construction throws.
            Id = IdDefaultValue;
            Name = NameDefaultValue;
            Description = DescriptionDefaultValue;
            // Each setter above sets Dirty to true, so a new object would start dirty without this
            // reset; it must stay after the three assignments.
            Dirty = false;
        }
        #endregion

        /// <summary>
        /// Speicherungsflagge für Identifikation.
        /// </summary>
        protected bool StoreIdentification { get; set; }
        #region Id Members

        /// <summary>
        /// Ruft die Id des Objektes ab oder legt sie fest.
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                // Assigning the current value is a no-op: no validation, no IdChanged, and Dirty
                // is left untouched.
                if (id == value)
                    return;

                string errorMsg = null;
                // IsIdValid may set errorMsg; if it returns false without setting it, the
                // exception carries a null message.
                if (!IsIdValid(value, ref errorMsg))
                    throw new ArgumentException(errorMsg);

                id = value;
                // Handlers see the new id but Dirty still has its old value, because Dirty is set
                // only after the event.
                OnIdChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// Prüft, ob die neue Id gültig ist.
        /// </summary>
        /// <param name="newId">Die neue Id.</param>
        /// <param name="errorMsg">
        /// Wenn die Methode <c>false</c> zurückgibt, lässt sich in dieser Zeichenfolge der Fehler ablesen.
        /// </param>
        /// <returns>
        /// Wenn die Id gültig ist, wird der Wert <c>true</c> zurückgegeben; im anderen Fall <c>false</c>.
        /// </returns>
        protected virtual bool IsIdValid(int newId, ref string errorMsg)
        {
            return true;
        }

        /// <summary>
        /// Adding the same delegate twice is ignored, so a handler runs at most once per change;
        /// the list is dropped again when the last handler is removed.
        /// </summary>
        public event EventHandler IdChanged
        {
            add
            {
                // The list exists only while at least one handler is registered, which keeps
                // objects without subscribers free of empty lists.
                if (idHandlers == null)
                    idHandlers = new List<EventHandler>();
                else if (idHandlers.Contains(value))
                    return;

                idHandlers.Add(value);
            }
            remove
            {
                if (idHandlers == null || !idHandlers.Contains(value))
                    return;

                idHandlers.Remove(value);
                if (idHandlers.Count == 0)
                    idHandlers = null;
            }
        }


        protected virtual void OnIdChanged()
        {
            if (idHandlers == null)
                return;

            // Handlers run on a snapshot, so a handler may subscribe or unsubscribe during the
            // call without breaking the loop; such changes take effect from the next raise.
            EventHandler[] evHandlers = idHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rückgabewert des von <see cref="BaseObject.Id"/> abgefragten Standard-Werts.
        /// </summary>
        protected virtual int IdDefaultValue
        {
            // -1 is the id of an object that has not been assigned one; it is also the fallback
            // when a stored id is missing on restore.
            get { return -1; }
        } 
        #endregion

        #region Name Members

        /// <summary>
        /// Ruft den Namen des Objekts ab oder legt diesen fest.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Null is rejected before the equality check, so Name is never null once the
                // constructor has finished.
                if (value == null)
                    throw new ArgumentNullException();
                if (name == value)
                    return;

                string errorMsg = null;
                // Validation runs only for a real change, so an override can reject a value
                // without being asked about the current one.
                if (!IsNameValid(value, ref errorMsg))
                    throw new ArgumentException(errorMsg);

                name = value;
                OnNameChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// Prüft, ob der neue Name gültig ist.
        /// </summary>
        /// <param name="newName">Der neue Name.</param>
        /// <param name="errorMsg">
        /// Wenn die Methode <c>false</c> zurückgibt, lässt sich in dieser Zeichenfolge der Fehler ablesen.
        /// </param>
        /// <returns>
        /// Wenn der Name gültig ist, wird der Wert <c>true</c> zurückgegeben; im anderen Fall <c>false</c>.
        /// </returns>
        protected virtual bool IsNameValid(string newName, ref string errorMsg)
        {
            return true;
        }

        public event EventHandler NameChanged
        {
            add
            {
                if (nameHandlers == null)
                    nameHandlers = new List<EventHandler>();
                else if (nameHandlers.Contains(value))
                    return;

                nameHandlers.Add(value);
            }
            remove
            {
                if (nameHandlers == null || !nameHandlers.Contains(value))
                    return;

                nameHandlers.Remove(value);
                if (nameHandlers.Count == 0)
                    nameHandlers = null;
            }
        }

        /// <summary>
        /// Löst das <see cref="BaseObject.NameChanged"/>-Ereignis aus.
        /// </summary>
        protected virtual void OnNameChanged()
        {
            if (nameHandlers == null)
                return;

            EventHandler[] evHandlers = nameHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Rückgabewert des von <see cref="BaseObject.Name"/> abgefragten Standard-Werts.
        /// </summary>
        protected virtual string NameDefaultValue
        {
            get { return "Name"; }
        } 
        #endregion

        #region Description Members

        /// <summary>
        ///  Ruft die Beschreibung des Objekts ab oder legt diese fest.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                // Like Name, Description never holds null; an empty string is accepted unless
                // IsDescriptionValid refuses it.
                if (value == null)
                    throw new ArgumentNullException();
                if (description == value)
                    return;

                string errorMsg = null;
                if (!IsDescriptionValid(value, ref errorMsg))
                    throw new ArgumentException(errorMsg);

                description = value;
                OnDescriptionChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// Prüft, ob die neue Beschreibung gültig ist.
        /// </summary>
        /// <param name="newDescription">Die neue Beschreibung.</param>
        /// <param name="errorMsg">
        /// Wenn die Methode <c>false</c> zurückgibt, lässt sich in dieser Zeichenfolge der Fehler ablesen.
        /// </param>
        /// <returns>
        /// Wenn die Beschreibung gültig ist, wird der Wert <c>true</c> zurückgegeben; im anderen Fall <c>false</c>.
        /// </returns>
        protected virtual bool IsDescriptionValid(string newDescription, ref string errorMsg)
        {
            return true;
        }

        public event EventHandler DescriptionChanged
        {
            add
            {
                if (descriptionHandlers == null)
                    descriptionHandlers = new List<EventHandler>();
                else if (descriptionHandlers.Contains(value))
                    return;

                descriptionHandlers.Add(value);
            }
            remove
            {
                if (descriptionHandlers == null || !descriptionHandlers.Contains(value))
                    return;

                descriptionHandlers.Remove(value);
                if (descriptionHandlers.Count == 0)
                    descriptionHandlers = null;
            }
        }

        /// <summary>
        /// Löst das <see cref="DescriptionChanged"/>-Ereignis aus, in dem es auch alle Ereignisdelegierten aufruft
        /// </summary>
        protected virtual void OnDescriptionChanged()
        {
            if (descriptionHandlers == null)
                return;

            EventHandler[] evHandlers = descriptionHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Rückgabewert des von <see cref="BaseObject.Description"/> abgefragten Standard-Werts.
        /// </summary>
        protected virtual string DescriptionDefaultValue
        {
            get { return "Beschreibung"; }
        } 
        #endregion

        #region IStorable Members

        /// <summary>
        /// Schreibt Id, Name und Beschreibung, sofern <see cref="StoreIdentification"/> gesetzt ist.
        /// </summary>
        /// <param name="pw">Eigenschaftsschreiber</param>
        public virtual void OnStore(IPropertyWriter pw)
        {
            // StoreIdentification is false unless a subclass sets it, so by default nothing is
            // written and OnRestore leaves Id, Name and Description unchanged.
            if (StoreIdentification)
            {
                pw.WriteProperty(ID_PERSISTENCE_NAME, Id);
                pw.WriteProperty(NAME_PERSISTENCE_NAME, Name);
                pw.WriteProperty(DESCRIPTION_PERSISTENCE_NAME, Description);
            }
        }
        /// <summary>
        /// Liest Id, Name und Beschreibung, sofern <see cref="StoreIdentification"/> gesetzt ist.
        /// </summary>
        /// <param name="pr">Eigenschaftsleser</param>
        public virtual void OnRestore(IPropertyReader pr)
        {
            if (StoreIdentification)
            {
                // Restoring goes through the public setters, so validation and change events run
                // and the object is marked dirty whenever a read value differs; a caller that
                // wants a clean object after loading must reset Dirty itself.
                Id = pr.ReadPropertyAsInt32(ID_PERSISTENCE_NAME, IdDefaultValue);
                Name = pr.ReadPropertyAsString(NAME_PERSISTENCE_NAME, NameDefaultValue);
                Description = pr.ReadPropertyAsString(DESCRIPTION_PERSISTENCE_NAME, DescriptionDefaultValue);
            }
        } 
        #endregion

        #region Dirty Members

        /// <summary>
        /// Ruft ab oder legt fest, ob das Objekt seit dem letzten Zurücksetzen geändert wurde.
        /// </summary>
        public bool Dirty
        {
            get { return dirty; }
            set
            {
                // DirtyChanged fires only on a real transition, so several edits in a row raise it
                // once, on the first change from false to true.
                if (dirty == value)
                    return;

                dirty = value;
                OnDirtyChanged();
            }
        }

        /// <summary>
        /// Ereignis des <see cref="IBaseObject"/>, wenn sich der Wert von <see cref="BaseObject.Dirty"/> ändert. 
        /// </summary>
        public event EventHandler DirtyChanged
        {
            add
            {
                if (dirtyHandlers == null)
                    dirtyHandlers = new List<EventHandler>();
                else if (dirtyHandlers.Contains(value))
                    return;

                dirtyHandlers.Add(value);
            }
            remove
            {
                if (dirtyHandlers == null || !dirtyHandlers.Contains(value))
                    return;

                dirtyHandlers.Remove(value);
                if (dirtyHandlers.Count == 0)
                    dirtyHandlers = null;
            }
        }

        /// <summary>
        /// Löst das <see cref="DirtyChanged"/>-Ereignis aus, wenn sich der Wert von 
        /// <see cref="BaseObject.Dirty"/> ändert. 
        /// </summary>
        protected virtual void OnDirtyChanged()
        {
            if (dirtyHandlers == null)
                return;

            EventHandler[] evHandlers = dirtyHandlers.ToArray();
            foreach (EventHandler evHandler in evHandlers)
                evHandler(this, EventArgs.Empty);
        }

        #endregion
        
        /// <summary>
        /// One shared source for all BaseObject instances; subclasses route their output elsewhere
        /// by overriding LocalTrace.
        /// </summary>
        private static readonly TraceSource traceSource = new TraceSource("Base");

        public static TraceSource BaseTraceSource
        {
            get { return traceSource; }
        }

        protected virtual TraceSource LocalTrace
        {
            get { return traceSource; }
        }

        public void TraceError(int msgId, string text)
        {
            LocalTrace.TraceEvent(TraceEventType.Error, msgId, text);
        }

        public void TraceError(int msgId, string format, params object[] args)
        {
            LocalTrace.TraceEvent(TraceEventType.Error, msgId, format, args);
        }

        public void TraceError(int msgId, string text, Exception e)
        {
            // The exception is appended through its ToString on a second line, so the stack trace
            // goes into the trace message.
            LocalTrace.TraceEvent(TraceEventType.Error, msgId, string.Format("{0}\n{1}", text, e));
        }

        public void TraceErrorData(int msgId, params Object[] data)
        {
            LocalTrace.TraceData(TraceEventType.Error, msgId, data);
        }

        public void TraceWarning(int msgId, string text)
        {
            LocalTrace.TraceEvent(TraceEventType.Warning, msgId, text);
        }

        public void TraceWarning(int msgId, string format, params Object[] args)
        {
            LocalTrace.TraceEvent(TraceEventType.Warning, msgId, format, args);
        }

        public void TraceWarning(int msgId, string text, Exception e)
        {
            LocalTrace.TraceEvent(TraceEventType.Warning, msgId, string.Format("{0}\n{1}", text, e));
        }

        public void TraceWarningData(int msgId, params Object[] data)
        {
            LocalTrace.TraceData(TraceEventType.Warning, msgId, data);
        }

        public void TraceInfo(int msgId, string text)
        {
            LocalTrace.TraceEvent(TraceEventType.Information, msgId, text);
        }

        public void TraceInfo(int msgId, string format, params Object[] args)
        {
            LocalTrace.TraceEvent(TraceEventType.Information, msgId, format, args);
        }

        public void TraceInfoData(int msgId, params Object[] data)
        {
            LocalTrace.TraceData(TraceEventType.Information, msgId, data);
        }

        public void TraceVerbose(int msgId, string text)
        {
            LocalTrace.TraceEvent(TraceEventType.Verbose, msgId, text);
        }

        public void TraceVerbose(int msgId, string format, params Object[] args)
        {
            LocalTrace.TraceEvent(TraceEventType.Verbose, msgId, format, args);
        }

        public void TraceVerboseData(int msgId, Object data)
        {
            LocalTrace.TraceData(TraceEventType.Verbose, msgId, data);
        }

        public void TraceVerboseData(int msgId, params Object[] data)
        {
            LocalTrace.TraceData(TraceEventType.Verbose, msgId, data);
        }
   }
}
