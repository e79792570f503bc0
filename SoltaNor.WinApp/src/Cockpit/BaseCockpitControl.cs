/*
 * Base user control for cockpit views: a caption in a title panel above a content panel, bound to
 * at most one CockpitExtension at a time. Assigning Extension detaches from the previous extension
 * and attaches to the new one. Attaching adds the view to the extension's Views under CockpitId
 * and keeps the caption in step with the extension's Name. Model events are subscribed by name
 * through reflection, using wrappers that move calls onto the UI thread. The wrappers are stored
 * in syncHandlers, so the same target, event name and handler can later unsubscribe them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Hosting;
using System.Security.Policy;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit.Model;
using Path = System.IO.Path;
using SoltaNor.Persistence;
using System.IO;
using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Cockpit;
using System.Drawing;
using System.Reflection;

namespace SoltaNor.WinApp.Cockpit
{
    public partial class BaseCockpitControl : UserControl, ICockpitControlView
    {
        #region Delegates & Events

        public event EventHandler HeightChanged;

        #endregion
 
        /// <summary>
        /// Last height reported; it starts at 0, so the first size change to a nonzero height
        /// raises HeightChanged.
        /// </summary>
        private int oldHeight = 0;
 
        private CockpitExtension extension;

        /// <summary>
        /// Maps each (target, event name, original handler) triple to the wrapper actually
        /// subscribed. Tuples compare by value, so beginning the same triple twice throws from
        /// Dictionary.Add, and ending one that was never begun throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Tuple<Object, String, Delegate>, Delegate> syncHandlers
            = new Dictionary<Tuple<Object, String, Delegate>, Delegate>();

        protected BaseCockpitControl() {
            InitializeComponent();            
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Height != oldHeight)
            {
                if (HeightChanged != null)
                {
                    HeightChanged(this, EventArgs.Empty);
                }
                oldHeight = Height;
            }
        }

        protected string CockpitCaption
        {
            get { return lblCaption.Text; }
            set { lblCaption.Text = value; }
        }

        #region Title-Region

        /// <summary>
        /// With the title hidden the content still starts 4 pixels down. With the designer sizes, a
        /// visible title puts the content at Top 18, and a hidden one at Top 4.
        /// </summary>
        protected int TitleRegionHeight
        {
            get { return TitleRegionVisible ? panelTitle.Height : 4; }
        }

        public bool TitleRegionVisible
        {
            get { return panelTitle.Visible; }
            set
            {
                // Moves the content and resizes the control to content height plus title region,
                // which can raise HeightChanged through OnSizeChanged.
                panelTitle.Visible = value;
                panelContent.Top = TitleRegionHeight;
                Height = panelContent.Height + TitleRegionHeight;
            }
        }

        #endregion

        #region Cockpit Extension Attachment

        /// <summary>
        /// Used as the Views key both on attach and on removal, so changing it while an extension
        /// is attached would make removal use a different key.
        /// </summary>
        public String CockpitId { get; internal set; }

        public CockpitExtension Extension
        {
            get { return extension; }
            set
            {
                // Assigning the current extension again does nothing. Otherwise the removal hook
                // runs before the field changes, so it still sees the old extension.
                if (extension == value)
                    return;
                if (extension != null)
                    OnCockpitExtensionRemoving();
                extension = value;
                if (extension != null)
                    OnCockpitExtensionAttaching();
            }
        }
        
        protected virtual void OnCockpitExtensionAttaching()
        {
            // The caption is set once immediately, then kept current by the ValueChanged
            // subscription on Name.
            Extension.Views.Add(this.CockpitId, this);
            NameChangedHandler(Extension, EventArgs.Empty);
            BeginSyncedListeningToEvent(Extension.Name, "ValueChanged", NameChangedHandler);
        }

        protected virtual void OnCockpitExtensionRemoving()
        {
            Extension.Views.Remove(this.CockpitId);
            EndSyncedListeningToEvent(Extension.Name, "ValueChanged", NameChangedHandler);
        }
		
        /// <summary>
        /// Reads the attached extension's Name rather than the sender.
        /// </summary>
        private void NameChangedHandler(object sender, EventArgs e)
        {
            CockpitCaption = extension.Name.Value;
        }

        #endregion

        /// <summary>
        /// The event is looked up by name on the target's runtime type and must exist there as a
        /// public event. When raised from another thread, the wrapper posts the handler to the UI
        /// thread with BeginInvoke, so it then runs later; on the UI thread it calls the handler
        /// directly.
        /// </summary>
        protected void BeginSyncedListeningToEvent(Object target, String eventName, EventHandler handler)
        {
            var targetType = target.GetType();
            var eventInfo = targetType.GetEvent(eventName);
            EventHandler targetHandler = delegate(Object sender, EventArgs args)
            {
                if (InvokeRequired)
                    BeginInvoke(handler, sender, args);
                else
                    handler(sender, args);
            };
            var key = Tuple.Create(target, eventName, (Delegate)handler);
            syncHandlers.Add(key, targetHandler);
            eventInfo.AddEventHandler(target, targetHandler);
        }

        /// <summary>
        /// Same as the non-generic overload, for EventHandler&lt;T&gt; events; both share
        /// syncHandlers and key entries by the original handler delegate.
        /// </summary>
        protected void BeginSyncedListeningToEvent<T>(Object target, String eventName, EventHandler<T> handler)
            where T : EventArgs
        {
            var targetType = target.GetType();
            var eventInfo = targetType.GetEvent(eventName);
            EventHandler<T> targetHandler = delegate(Object sender, T args)
            {
                if (InvokeRequired)
                    BeginInvoke(handler, sender, args);
                else
                    handler(sender, args);
            };
            var key = Tuple.Create(target, eventName, (Delegate)handler);
            syncHandlers.Add(key, targetHandler);
            eventInfo.AddEventHandler(target, targetHandler);
        }

        /// <summary>
        /// The wrapper is found by the same triple, so the handler must equal the delegate used to
        /// subscribe; method-group conversions of the same method on the same instance compare
        /// equal.
        /// </summary>
        protected void EndSyncedListeningToEvent(Object target, String eventName, EventHandler handler)
        {
            var targetType = target.GetType();
            var eventInfo = targetType.GetEvent(eventName);
            var key = Tuple.Create(target, eventName, (Delegate)handler);
            eventInfo.RemoveEventHandler(target, syncHandlers[key]);
            syncHandlers.Remove(key);
        }

        protected void EndSyncedListeningToEvent<T>(Object target, String eventName, EventHandler<T> handler)
            where T : EventArgs
        {
            var targetType = target.GetType();
            var eventInfo = targetType.GetEvent(eventName);
            var key = Tuple.Create(target, eventName, (Delegate)handler);
            eventInfo.RemoveEventHandler(target, syncHandlers[key]);
            syncHandlers.Remove(key);
        }        
    }
}
