/*
 * Narrows a node's acceptable input types to one shared type and publishes that choice to both
 * input and output consumers. It watches the registered input ports: the first port to connect
 * while nothing is selected fixes the selection, and the selection is cleared once no registered
 * port is connected. Each change raises both change events, and the selection is persisted as a
 * type name and an assembly name.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Persistence;
using SoltaNor.Model;
using System.Reflection;

namespace SoltaNor.Core {
  public class InPortDataTypeGroup : IExtension<INode>, IStorable, IInPortDataTypeProvider, IOutPortDataTypeProvider {
    public const string EXT_ID = "DNCore:InPortTypeGroup";

    /// <summary>
    /// Shared by all instances and bumped once per construction, so the first instance's Id ends in
    /// ":0" and the next in ":1".
    /// </summary>
    private static int idCnt;

    private readonly string extId = EXT_ID + ':' + (idCnt++);

    private readonly List<InPort> inPorts = new List<InPort>();
    private readonly Type[] types;
    private Type selected;

    public InPortDataTypeGroup(params Type[] types) {
      this.types = types;
    }

    public void RegisterInPort(InPort iP) {
      inPorts.Add(iP);
      iP.ConnectionChange += InPortConnectionChangeHandler;
      iP.SupportedDataTypeChanged += InPortSupportedDataTypeChangedHandler;
    }

    public void UnregisterInPort(InPort iP) {
      if(inPorts.Contains(iP)) {
        iP.ConnectionChange -= InPortConnectionChangeHandler;
        iP.SupportedDataTypeChanged -= InPortSupportedDataTypeChangedHandler;
        inPorts.Remove(iP);
      }
    }

    /// <summary>
    /// Receives the port's new connection count. Only two cases change the selection: a disconnect
    /// that leaves no registered port connected, or a first connection while nothing is selected.
    /// </summary>
    private void InPortConnectionChangeHandler(Port port, int count) {
      InPort iP = (InPort)port;
      
      // disconnect
      if ((selected != null) && (count == 0)) {
        // is there another connection
        bool hasConnection = false;
        // The scan includes the reporting port too, so any port that still reports connections
        // keeps the selection.
        foreach(InPort inPort in inPorts) {
          if(inPort.ConnectionCount > 0) { 
            hasConnection = true;
            break;
          }
        }
        if(hasConnection == false) {
          selected = null;
          OnInPortSupportChanged();
          OnOutPortSupportChanged();
        }

      // connect
      } else if ((selected == null) && (count > 0) && (iP.SupportedDataType != null)) {
        // is this the first connection
        bool allreadyHasConnection = false;
        // The reporting port is skipped because its count is already above zero; if any other port
        // is connected, the selection is left alone.
        foreach(InPort inPort in inPorts) {
          if((inPort != iP) && (inPort.ConnectionCount > 0)) {
            allreadyHasConnection = true;
            break;
          }
        }
        if(allreadyHasConnection == false) {
          selected = iP.SupportedDataType;
          OnInPortSupportChanged();
          OnOutPortSupportChanged();
        }
      }
    }

    /// <summary>
    /// Adopts the port's current type, even a null one, whatever the connection state, and raises
    /// both events only when it differs from the selection.
    /// </summary>
    private void InPortSupportedDataTypeChangedHandler(object sender, EventArgs e) {
      InPort iP = (InPort)sender;
      Type supType = iP.SupportedDataType;
      if (selected != supType) {
        selected = supType;
        OnInPortSupportChanged();
        OnOutPortSupportChanged();
      }
    }

    #region IExtension<INode> Member

    public string Id {
      get {
        return extId;
      }
    }

    public void AfterAttaching(INode g) {
    }

    public void AfterDetaching(INode o) {
    }

    #endregion

    #region IStorable Member

    /// <summary>
    /// Writes nothing while no type is selected, so a later restore finds no selectedType property
    /// and keeps the current selection.
    /// </summary>
    public void OnStore(Persistence.IPropertyWriter pw) {
      if(selected != null) {
        pw.WriteProperty("selectedType", selected.FullName);
        pw.WriteProperty("selectedTypeAssembly", selected.Assembly.FullName);
      }
    }

    /// <summary>
    /// Searches only assemblies already loaded; if none matches, nothing changes. Assembly.GetType
    /// returns null for an unknown name, which clears the selection but still raises both events.
    /// </summary>
    public void OnRestore(Persistence.IPropertyReader pr) {
      if(pr.ContainsProperty("selectedType")) {
        string type = pr.ReadPropertyAsString("selectedType", null);
        string ass = pr.ReadPropertyAsString("selectedTypeAssembly", null);
        if((type != null) && (ass != null)) {
          foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {            
            if(ass.Equals(assembly.FullName)) {
              selected = assembly.GetType(type);
              OnInPortSupportChanged();
              OnOutPortSupportChanged();
              break;
            }
          }
        }
      }
    }

    public void AfterRestoring() {
    }

    public bool IsUsingStorage {
      get {
        return true;
      }
    }

    #endregion

    #region IInPortDataTypeProvider Member

    public event EventHandler SupportedDataTypesChanged;
    private void OnInPortSupportChanged() {
      if(SupportedDataTypesChanged != null) {
        SupportedDataTypesChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// With no selection this is the constructor's array itself; with one, it is a new one-element
    /// array.
    /// </summary>
    public Type[] SupportedDataTypes {
      get {
        if(selected == null) {
          return this.types;
        }
        return new Type[] { selected };
      }
    }

    #endregion

    #region IOutPortDataTypeProvider Member

    public event EventHandler SupportedDataTypeChanged;
    private void OnOutPortSupportChanged() {
      if(SupportedDataTypeChanged != null) {
        SupportedDataTypeChanged(this, EventArgs.Empty);
      }
    }

    public Type SupportedDataType {
      get {
        return selected;
      }
    }

    #endregion
  }
}
