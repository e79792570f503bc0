using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SoltaNor.Model;
using SoltaNor.Core;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Persistence;
using SoltaNor.Ext.Visual.Properties;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Ermoeglicht eine Node ein beliebiges programmierbare GUI anzuzeigen.
  /// </summary>
  public class ViewPortExtension : IExtension<INode>, IStorable, IXmlSerializable {
      #region .: Fields :.
    /// <summary>
    /// Caption of the visible form to show.
    /// </summary>
    private string caption;
    /// <summary>
    /// Local identifier from the constructor; the public Id wraps it with the type's full name, so
    /// two viewports on one node need distinct local ids.
    /// </summary>
    private readonly string id;
    /// <summary>
    /// Icon of the visible form to show.
    /// </summary>
    private Icon icon;
    /// <summary>
    /// Set only between AfterAttaching and AfterDetaching; null before attach and after detach.
    /// </summary>
    private INode node;
    /// <summary>
    /// Control to show.
    /// </summary>
    private Control control;
    /// <summary>
    /// Holds the XML represation of the control.
    /// </summary>
    private String xmlCache;
    /// <summary>
    /// Starts false, so the first assignment of true raises Show.
    /// </summary>
    private bool visible;
      #endregion


      #region .: Ctor :.
    /// <summary>
    /// Erstellt eine neue ViewPort-Extension.
    /// </summary>
    /// <param name="localId">Lokaler Identifier.</param>
    public ViewPortExtension(string localId, string caption) :
      this(localId, caption, Resources.ico_ViewPort) {
    }

    /// <summary>
    /// Erstellt eine neue ViewPort-Extension.
    /// </summary>
    /// <param name="localId">Lokaler Identifier.</param>
    public ViewPortExtension(string localId, string caption, Icon icon) {
      // No null check here; the Caption setter ignores null, but the constructor stores whatever
      // it is given.
      this.id = localId;
      this.caption = caption;
      this.icon = icon;
    }
      #endregion



      #region .: Public Properties :.
    /// <summary>
    /// Get/Set caption of viewport
    /// </summary>
    public string Caption {
      get {
        return caption;
      }
      set {
        // Null is silently ignored so Caption keeps its last value, and an equal value raises no
        // CaptionChanged.
        if (caption != value && value != null) {
          caption = value;

          // fire event
          if (CaptionChanged != null) {
            CaptionChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Get/Set icon of viewport
    /// </summary>
    public Icon Icon {
      get {
        return icon;
      }
      set {
        // Compared by reference, so assigning a different Icon instance with the same image still
        // raises IconChanged.
        if (icon != value) {
          icon = value;

          // fire event
          if (IconChanged != null) {
            IconChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Determine if the viewport is visible or not in GUI.
    /// </summary>
    public bool Visible {
      get {
        return visible;
      }
      set {
        // Show or Hide is raised only on a real change, so setting the same value twice raises
        // nothing.
        if (visible != value) {
          visible = value;
          if (visible) {
            if (Show != null) {
              Show(this, EventArgs.Empty);
            }
          }
          else {
            if (Hide != null) {
              Hide(this, EventArgs.Empty);
            }
          }
        }
      }
    }


    /// <summary>
    /// Gets or sets the control to show.
    /// </summary>
    public Control ViewPortControl {
      get {
        return control;
      }
      set {
        // Reference comparison; assigning the same control again raises no ViewPortControlChanged.
        if (control != value) {
          control = value;

          // fire event
          if (ViewPortControlChanged != null) {
            ViewPortControlChanged(this, EventArgs.Empty);
          }
        }
      }
    }
    #endregion



    #region IExtension<INode> Members

    public string Id {
      get {
        // Example: local id "main" gives "SoltaNor.Ext.Visual.ViewPortExtension[main]".
        return this.GetType().FullName + "[" + id + "]";
      }
    }

    public void AfterAttaching(INode g) {
      this.node = g;
    }

    public void AfterDetaching(INode o) {
      // Hide is raised before the node is cleared, so Hide handlers can still read Node.
      Visible = false;
      this.node = null;

      // fire event
      if (Detaching != null) {
        // Raised after Node is already null.
        Detaching(this, EventArgs.Empty);
      }
    }

    #endregion

    #region IStorable Members

    /// <summary>
    /// Storing is raised first so handlers can fill the cache via StoreToXmlCache before it is
    /// checked.
    /// </summary>
    public virtual void OnStore(IPropertyWriter writer) {
      // fire event
      if (Storing != null) {
        Storing(this, EventArgs.Empty);
      }

      // With no cache, nothing is written and the stored data holds no "viewPortXml" property.
      if (xmlCache != null) {

        // save the control to the xml-cache
        writer.WritePropertyObject("viewPortXml", this);
      }
    }

    /// <summary>
    /// ReadXml fills xmlCache from the stored property; Restored is raised only if the result is
    /// not blank.
    /// </summary>
    public virtual void OnRestore(IPropertyReader reader) {
      // restore the control from the xml-cache
      reader.ReadPropertyAsObject("viewPortXml", this);


      // fire event
      if (xmlCache != null && xmlCache.Trim().Length > 0) {
        if (Restored != null) {
          Restored(this, EventArgs.Empty);
        }

        // give it chance to construct the gui
        Application.DoEvents();
      }
    }
    #endregion

    #region IStorable Members


    public void AfterRestoring() {
    }

    #endregion

    #region IStorable Members


    public bool IsUsingStorage {
      get { return true; }
    }

    #endregion
    /// <summary>
    /// Stored the xml representation of the object to a cache.
    /// </summary>
    /// <param name="o"></param>
    public void StoreToXmlCache(IXmlSerializable o) {
      // The target object writes itself into an indented in-memory XML string.
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings xws = new XmlWriterSettings();
      xws.Indent = true;
      xws.IndentChars = "  ";
      XmlWriter w = XmlWriter.Create(sb, xws);
      o.WriteXml(w);
      w.Close();

      // remove xml-prolog
      xmlCache = sb.ToString();
      // Drops everything up to and including the "?>" of the XML declaration; if none is found
      // IndexOf gives -1 and the Substring starts at 1, cutting the first character.
      xmlCache = xmlCache.Substring(xmlCache.IndexOf("?>") + 2) + xws.NewLineChars;
      
    }

    /// <summary>
    /// Reads an object from the cached xml representation.
    /// </summary>
    /// <param name="o"></param>
    public void RestoreFromXmlCache(IXmlSerializable o) {
      // Throws if xmlCache is null, so this must only run after a cache was stored or restored.
      System.IO.StringReader sr = new System.IO.StringReader(xmlCache);
      XmlReader reader = XmlReader.Create(sr);
      o.ReadXml(reader);
    }

    /// <summary>
    /// Gets the corresponding node for this extension.
    /// </summary>
    public INode Node {
      get { return node; }
    }

    #region IXmlSerializable Members

    public System.Xml.Schema.XmlSchema GetSchema() {
      return null;
    }

    public void ReadXml(System.Xml.XmlReader reader) {
      // jump to root
      reader.MoveToContent();

      // read xml
      xmlCache = reader.ReadOuterXml();
    }

    public void WriteXml(System.Xml.XmlWriter writer) {

      // write xml
      writer.WriteRaw(xmlCache);
    }

    #endregion

    /// <summary>
    /// Occurs when control should be shown.
    /// </summary>
    public event EventHandler Show;

    /// <summary>
    /// Occurs when control should be hidden.
    /// </summary>
    public event EventHandler Hide;

    /// <summary>
    /// Occurs when the view port control has changed.
    /// </summary>
    public event EventHandler ViewPortControlChanged;


    /// <summary>
    /// Occurs when the caption changes.
    /// </summary>
    public event EventHandler CaptionChanged;

    /// <summary>
    /// Occurs when the icon changes.
    /// </summary>
    public event EventHandler IconChanged;

    /// <summary>
    /// Occurs when the extension will be detached.
    /// </summary>
    public event EventHandler Detaching;

    /// <summary>
    /// Occurs when the host store the extension.
    /// </summary>
    public event EventHandler Storing;

    /// <summary>
    /// Occurs when the host restore the extension.
    /// </summary>
    public event EventHandler Restored;
  }
}
