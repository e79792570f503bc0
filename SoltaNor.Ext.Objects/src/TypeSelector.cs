/*
 * A WinForms control that lets the user pick a type in three cascading steps: assembly, then
 * namespace, then type. Each property setter syncs its combo box, rebuilds the next level's list
 * through InitNamespaces or InitTypes and enables that level's controls, so a change flows down
 * the chain. The lists assemblies, nameSpaces and types mirror the combo items, and the selection
 * handlers map a chosen caption back to its object. The assembly list is rebuilt whenever the
 * AppDomain loads an assembly, and every change to Type raises TypeSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

namespace SoltaNor.Ext.Objects
{
  [System.Drawing.ToolboxBitmap(typeof(TypeSelector), "TypeSelector")]
  [DnDoc("A control to select a type from an AppDomain.", Topic = "TypeSelector", SeeAlso = typeof(MemberSelector))]
  public partial class TypeSelector : UserControl
  {
    public Assembly Assembly
    {
      get 
      { 
        return assembly; 
      }
      private set
      {
        // An unchanged value returns at once, which also ends the loop when setting SelectedItem
        // raises cmbAssembly_SelectedIndexChanged and that handler assigns the same assembly back.
        if(assembly == value)
          return;
        assembly = value;
        if(assembly != null)
        {
          string caption = ClrTools.GetAssemblyCaption(assembly);
          if(!caption.Equals(cmbAssembly.SelectedItem))
            cmbAssembly.SelectedItem = caption;
        }
        else
          cmbAssembly.SelectedIndex = -1;
        InitNamespaces();
        bool s = assembly != null;
        lblNamespace.Enabled = s;
        cmbNamespace.Enabled = s;
      }
    }

    public string NameSpace
    {
      get
      {
        return nameSpace;
      }
      private set
      {
        if(nameSpace == value)
          return;
        nameSpace = value;
        string caption = ClrTools.GetNamespaceCaption(nameSpace);
        // A null namespace stands for the global namespace, so it is selected in the combo only
        // when the assembly has types there.
        if(nameSpace != null || nameSpaces.Contains(null))
        {
          if(!caption.Equals(cmbNamespace.SelectedItem))
            cmbNamespace.SelectedItem = caption;
        }
        InitTypes();
        bool s = nameSpaces.Contains(null) || nameSpace != null;
        lblType.Enabled = s;
        cmbType.Enabled = s;
      }
    }

    public Type Type
    {
      get
      {
        return type;
      }
      set
      {
        if(type == value)
          return;
        if(value != null)
        {
          // Assembly and NameSpace are set before the type is stored; each triggers InitTypes,
          // which would clear a stored type that lies outside the old assembly or namespace.
          Assembly = value.Assembly;
          NameSpace = value.Namespace;
          type = value;
          string caption = ClrTools.GetTypeCaption(type);
          if(!caption.Equals(cmbType.SelectedItem))
            cmbType.SelectedItem = caption;
        }
        else
        {
          type = null;
          cmbType.SelectedIndex = -1;
        }
        // Raised on every change, including a reset to null.
        OnTypeSelected();
      }
    }

    public event EventHandler TypeSelected;

    protected void OnTypeSelected()
    {
      if(TypeSelected != null)
        TypeSelected(this, EventArgs.Empty);
    }


    readonly List<Assembly> assemblies = new List<Assembly>();
    readonly List<string> nameSpaces = new List<string>();
    readonly List<Type> types = new List<Type>();

    private Assembly assembly;
    /// <summary>
    /// Set while InitAssemblies clears and refills the assembly combo, so the handler ignores the
    /// selection changes this causes.
    /// </summary>
    private volatile bool isInitializingAssemblies;
    private string nameSpace;
    private Type type;

    public TypeSelector()
    {
      InitializeComponent();
      
      InitAssemblies();
      // AppDomain events are static and hold this control, so the handler is removed again on
      // Disposed.
      AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
      Disposed += TypeSelector_Disposed;
      // Assemblies loaded before the handle exists are picked up when it is created.
      HandleCreated += (s, e) => InitAssemblies();
    }

    void TypeSelector_Disposed(object sender, EventArgs e)
    {
      AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;
    }

    void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
    {
      if(!IsHandleCreated)
        return;
      // AssemblyLoad can fire on any thread; Invoke runs the refresh on the UI thread and needs a
      // window handle, hence the check above.
      Invoke((System.Threading.ThreadStart)InitAssemblies);
    }

    void InitAssemblies()
    {
      isInitializingAssemblies = true;
      assemblies.Clear();
      assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
      assemblies.Sort((a1, a2) => ClrTools.GetAssemblyCaption(a1).CompareTo(ClrTools.GetAssemblyCaption(a2)));

      cmbAssembly.Items.Clear();
      assemblies.ForEach(a => cmbAssembly.Items.Add(ClrTools.GetAssemblyCaption(a)));

      // A selected assembly that is no longer listed is cleared, and its setter rebuilds the
      // namespaces; otherwise they are rebuilt here, so each refresh rebuilds them once.
      if(Assembly != null && !assemblies.Contains(Assembly))
        Assembly = null;
      else
        InitNamespaces();

      // Items.Clear dropped the selection, so it is restored here.
      if(Assembly != null)
        cmbAssembly.SelectedItem = ClrTools.GetAssemblyCaption(Assembly);

      isInitializingAssemblies = false;
    }

    void InitNamespaces()
    {
      nameSpaces.Clear();
      if(Assembly != null)
        foreach(Type t in GoodTypes(Assembly))
        {
          string ns = t.Namespace;
          if(!nameSpaces.Contains(ns))
            nameSpaces.Add(ns);
        }
      // The default string comparison sorts null before any name, so the global namespace comes
      // first.
      nameSpaces.Sort();

      cmbNamespace.Items.Clear();
      nameSpaces.ForEach(ns => cmbNamespace.Items.Add(ClrTools.GetNamespaceCaption(ns)));

      if(NameSpace != null && !nameSpaces.Contains(NameSpace))
        NameSpace = null;
      else
        InitTypes();

      if(NameSpace != null)
        cmbNamespace.SelectedItem = ClrTools.GetNamespaceCaption(NameSpace);
    }

    /// <summary>
    /// A nested type takes the namespace of its outermost declaring type, so nested types are
    /// listed with their container.
    /// </summary>
    string GetNamespace(Type t)
    {
      return !t.IsNested ? t.Namespace : GetNamespace(t.DeclaringType);
    }

    void InitTypes()
    {
      types.Clear();
      if(Assembly != null)
        foreach(Type t in GoodTypes(Assembly))
        {
          if(GetNamespace(t) == NameSpace)
            types.Add(t);
        }
      types.Sort((t1, t2) => ClrTools.GetTypeCaption(t1).CompareTo(ClrTools.GetTypeCaption(t2)));

      cmbType.Items.Clear();
      types.ForEach(t => cmbType.Items.Add(ClrTools.GetTypeCaption(t)));
      // Restores the selection lost by Items.Clear before the consistency check below.
      if(Type != null)
        cmbType.SelectedItem = ClrTools.GetTypeCaption(Type);

      // A type outside the current assembly or namespace is cleared, which raises TypeSelected.
      if(Type != null && (Type.Assembly != Assembly || Type.Namespace != NameSpace))
        Type = null;

      if(Type != null)
        cmbType.SelectedItem = ClrTools.GetTypeCaption(Type);
    }

    void cmbAssembly_SelectedIndexChanged(object sender, EventArgs e)
    {
      if(isInitializingAssemblies)
        return;
      // Every matching caption is assigned, so if captions repeat, the last match wins.
      foreach(Assembly assembly in assemblies.ToArray())
        if(ClrTools.GetAssemblyCaption(assembly).Equals(cmbAssembly.SelectedItem))
          Assembly = assembly;
    }

    void cmbNamespace_SelectedIndexChanged(object sender, EventArgs e)
    {
      foreach(string nameSpace in nameSpaces)
        if(ClrTools.GetNamespaceCaption(nameSpace).Equals(cmbNamespace.SelectedItem))
          NameSpace = nameSpace;
    }

    void cmbType_SelectedIndexChanged(object sender, EventArgs e)
    {
      foreach(Type t in types.ToArray())
        if(ClrTools.GetTypeCaption(t).Equals(cmbType.SelectedItem))
          Type = t;
    }

    /// <summary>
    /// InitNamespaces and InitTypes both take their types from here, so the namespace list and type
    /// list stay consistent.
    /// </summary>
    static IEnumerable<Type> GoodTypes(Assembly assembly)
    {
      return ClrTools.GetTypes(assembly, false);
    }

  }
}
