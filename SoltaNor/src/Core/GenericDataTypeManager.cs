/*
 * Links one in-port to an open generic type definition and tracks which closed form of it the
 * connected out-port supplies. The constructor installs CompatibilityChecker on the port. It
 * matches the out-port's type, or one of its interfaces, against the definition and the
 * per-argument constraints, and records the match in lastCheckedType. When the port's connection
 * count changes, that recorded type becomes selectedType (null at zero connections), and
 * SelectionChanged is raised. Providers from GetOutPortProvider and GetInPortProvider listen to
 * that event and expose one generic argument of the selection, which is also stored and restored
 * by assembly-qualified name.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Model;
using SoltaNor.Properties;
using System.Reflection;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    public class GenericDataTypeManager : IExtension<INode>
    {
        /// <summary>
        /// Decides whether one generic argument of a candidate closed type is acceptable;
        /// CheckConstraints asks every registered constraint for its index.
        /// </summary>
        public interface IConstraint
        {
            bool IsAllowed(Type type);
        }

        public class IncludingConstraint : IConstraint
        {
            private readonly List<Type> allowedTypes = new List<Type>();

            public IncludingConstraint(params Type[] allowedTypes)
            {
                this.allowedTypes.AddRange(allowedTypes);
            }

            /// <summary>
            /// Accepts the argument if any listed type is assignable from it; an empty list accepts
            /// nothing. For example, with IComparable listed, int passes because
            /// IComparable.IsAssignableFrom(int) is true.
            /// </summary>
            public bool IsAllowed(Type type)
            {
                foreach (Type allowedType in allowedTypes)
                {
                    if (allowedType.IsAssignableFrom(type))
                        return true;
                }
                return false;
            }
        }

        public class ExcludingConstraint : IConstraint
        {
            private readonly List<Type> disallowedTypes = new List<Type>();
            public ExcludingConstraint(params Type[] disallowedTypes)
            {
                this.disallowedTypes.AddRange(disallowedTypes);
            }

            /// <summary>
            /// Rejects the argument if any listed type is assignable from it; an empty list accepts
            /// everything.
            /// </summary>
            public bool IsAllowed(Type type)
            {
                foreach (Type disallowedType in disallowedTypes)
                {
                    if (disallowedType.IsAssignableFrom(type))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Exposes one generic argument of the parent's selected type to either kind of port, and
        /// raises both change events so out-port and in-port consumers re-read it.
        /// </summary>
        private class GenericArgumentTypeProvider : IOutPortDataTypeProvider, IInPortDataTypeProvider
        {
            private readonly GenericDataTypeManager parent;
            private readonly int index;
            /// <summary>
            /// Null until the first selection change, so SupportedDataType is null and
            /// SupportedDataTypes is empty before then.
            /// </summary>
            private Type[] genericArgumentTypes;

            public GenericArgumentTypeProvider(GenericDataTypeManager parent, int index)
            {
                this.index = index;
                this.parent = parent;
                this.parent.SelectionChanged += new EventHandler(parent_SelectionChanged);
            }

            void parent_SelectionChanged(object sender, EventArgs e)
            {
                // Reads the parent's field, not the event arguments; for example, a selection of
                // IDictionary<string,int> caches {string, int}, and index 1 yields int.
                genericArgumentTypes = (parent.selectedType != null) ? parent.selectedType.GetGenericArguments() : null;
                if (SupportedDataTypeChanged != null)
                    SupportedDataTypeChanged(this, EventArgs.Empty);
                if (SupportedDataTypesChanged != null)
                    SupportedDataTypesChanged(this, EventArgs.Empty);
            }

            #region IOutPortDataTypeProvider Implementation

            public event EventHandler SupportedDataTypeChanged;
            public Type SupportedDataType
            {
                get { return (genericArgumentTypes != null) ? genericArgumentTypes[index] : null; }
            }

            #endregion

            #region IInPortDataTypeProvider Implementation

            /// <summary>
            /// Registrations are not tracked, because the supported type depends only on the
            /// parent's selection.
            /// </summary>
            public void RegisterInPort(InPort iP)
            {
            }

            public void UnregisterInPort(InPort iP)
            {                
            }

            public event EventHandler SupportedDataTypesChanged;
            public Type[] SupportedDataTypes
            {
                // Returns a new single-element array on each read, or an empty array when nothing
                // is selected.
                get { return (genericArgumentTypes != null) ? new Type[] { genericArgumentTypes[index] } : new Type[0]; }
            }

            #endregion
        }

        public const string EXT_ID = "DNCore:GenericDataTypeManager";

        /// <summary>
        /// Shared across instances, so each manager gets its own Id suffix; for example, the first
        /// gets ":0" and the next ":1".
        /// </summary>
        private static int idCnt;

        private readonly InPort iP;
        private readonly string extId = EXT_ID + ":" + idCnt++;
        private readonly Type genericType;
        /// <summary>
        /// Set by each successful or null-type compatibility check; iP_ConnectionChange takes it as
        /// the selection, so the selection reflects the out-port checked most recently.
        /// </summary>
        private Type lastCheckedType = null;
        /// <summary>
        /// Pairs of argument index and constraint; one index may carry several constraints, and all
        /// of them must pass.
        /// </summary>
        private readonly List<KeyValuePair<int, IConstraint>> constraints = new List<KeyValuePair<int, IConstraint>>();

        private Type selectedType;
        private event EventHandler SelectionChanged;
        /// <summary>
        /// Only open definitions are accepted: typeof(IList&lt;&gt;) passes, while
        /// typeof(IList&lt;int&gt;) throws.
        /// </summary>
        public GenericDataTypeManager(InPort iP, Type genericType)
        {
            if (!genericType.IsGenericTypeDefinition)
                throw new ArgumentException(Resources.GenericDataTypeManager_Exception_GenericTypeDefExpected, "genericType");

            this.iP = iP;
            iP.CompatibilityChecker = CompatibilityChecker;
            iP.ConnectionChange += iP_ConnectionChange;
            this.genericType = genericType;
        }

        public void AddConstraint(int genericArgumentIndex, IConstraint constraint)
        {
            // The index counts the definition's type parameters; for example, IDictionary<,>
            // allows 0 and 1.
            if (genericArgumentIndex >= genericType.GetGenericArguments().Length) throw new IndexOutOfRangeException();
            constraints.Add(new KeyValuePair<int, IConstraint>(genericArgumentIndex, constraint));
        }

        public IOutPortDataTypeProvider GetOutPortProvider(int genericArgumentIndex)
        {
            if (genericArgumentIndex < 0 || genericArgumentIndex >= genericType.GetGenericArguments().Length)
                throw new ArgumentException(Resources.GenericDataTypeManager_Exception_WrongIndex, "genericArgumentIndex");
            // Each call creates a new provider that subscribes to this manager's SelectionChanged.
            return new GenericArgumentTypeProvider(this, genericArgumentIndex);
        }

        public IInPortDataTypeProvider GetInPortProvider(int genericArgumentIndex)
        {
            if (genericArgumentIndex < 0 || genericArgumentIndex >= genericType.GetGenericArguments().Length)
                throw new ArgumentException(Resources.GenericDataTypeManager_Exception_WrongIndex, "genericArgumentIndex");
            return new GenericArgumentTypeProvider(this, genericArgumentIndex);
        }
        void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
        void iP_ConnectionChange(Port port, int count)
        {
            // A count of zero clears the selection; any other count adopts the last checked type.
            selectedType = (count == 0) ? null : lastCheckedType;
            OnSelectionChanged();
        }
        
        /// <summary>
        /// Tries the out-port's own type first, then each interface in the order GetInterfaces
        /// returns; the first closed form of the definition that passes the constraints is returned
        /// through st. A null supported type is accepted and clears lastCheckedType; a failed check
        /// leaves lastCheckedType unchanged. For example, with IEnumerable&lt;&gt; and an out-port
        /// of List&lt;int&gt;, the direct test fails and the interface scan matches
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        bool CompatibilityChecker(OutPort oP, out Type st)
        {
            Type supportedType = oP.SupportedType;
            if (supportedType == null) { st = null; lastCheckedType = null; return true; }
            if (supportedType.IsGenericType && supportedType.GetGenericTypeDefinition() == genericType)
            {
                if (CheckConstraints(supportedType))
                {
                    st = supportedType;
                    lastCheckedType = supportedType;
                    return true;    
                }                
            }

            Type[] interfaces = supportedType.GetInterfaces();
            foreach (Type type in interfaces)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
                {
                    if (CheckConstraints(type))
                    {
                        st = type;
                        lastCheckedType = type;

                        return true;    
                    }                    
                }                    
            }
            st = null;
            return false;
        }

        /// <summary>
        /// Indexing by constraint key is in range, because AddConstraint bounds keys by the
        /// definition's arity and the type is a closed form of that definition.
        /// </summary>
        bool CheckConstraints(Type type)
        {
            Type[] genericTypeArguments = type.GetGenericArguments();

            foreach (var constraint in constraints)
            {
                if (!constraint.Value.IsAllowed(genericTypeArguments[constraint.Key]))
                {
                    return false;
                }
            }
            return true;
        }

        #region IExtension<INode> Members

        public string Id
        {
            get { return extId; }
        }

        public void AfterAttaching(INode g)
        {
        }

        public void AfterDetaching(INode o)
        {
        }

        /// <summary>
        /// Writes nothing when there is no selection, so a later restore leaves selectedType as it
        /// is.
        /// </summary>
        public void OnStore(IPropertyWriter pw)
        {
            if (selectedType != null)
            {
                pw.WriteProperty("selectedType", selectedType.FullName);
                pw.WriteProperty("selectedTypeAssembly", selectedType.Assembly.FullName);
            }
        }

        /// <summary>
        /// Looks only at assemblies already loaded in the current domain, matched by exact full
        /// name. If none matches, nothing changes and no event is raised. If the assembly matches
        /// but GetType finds no such type, selectedType becomes null and the event is still raised.
        /// </summary>
        public void OnRestore(IPropertyReader pr)
        {
            if (pr.ContainsProperty("selectedType"))
            {
                string stn = pr.ReadPropertyAsString("selectedType", null);
                string asn = pr.ReadPropertyAsString("selectedTypeAssembly", null);

                if (stn != null && asn != null)
                {
                    Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly assem in assems) 
                    {
                        if (asn.Equals(assem.FullName))
                        {
                            selectedType = assem.GetType(stn);
                            OnSelectionChanged();
                            return;
                        }
                    }                    
                }
            }
        }

        public void AfterRestoring()
        {
        }

        public bool IsUsingStorage
        {
            // Always true, even when there is no selection to write.
            get { return true; }
        }

        #endregion
    }
}
