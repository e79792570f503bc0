/*
 * Supplies an in port with a set of accepted data types that is edited in two steps. Edits go into
 * a mutable list, and only CommitChanges copies that list into the array returned by
 * SupportedDataTypes and raises the base change notification. RejectChanges discards edits by
 * refilling the list from the committed array. The node extension hooks are empty and nothing is
 * stored.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core {
    public class InPortDataTypeProvider : InPortDataTypeProviderBase,
                                          IExtension<INode> {
        public const string EXT_ID = "DNCore:InPortTypeProvider";

        /// <summary>
        /// Staging list, separate from the committed array. It starts empty even when types are
        /// passed to the constructor, so RejectChanges must be called first to edit from the
        /// current set.
        /// </summary>
        private readonly List<Type> dataTypeList = new List<Type>();
        private Type[] supportedTypes;

        public InPortDataTypeProvider() {
            supportedTypes = new Type[0];
        }

        public InPortDataTypeProvider(params Type[] types) {
            supportedTypes = types;
        }


        public override Type[] SupportedDataTypes {
            get { return supportedTypes; }
        }

        public IList<Type> DataTypeList {
            get { return dataTypeList; }
        }

        public void CommitChanges() {
            supportedTypes = dataTypeList.ToArray();
            OnSupportedDataTypesChanged();
        }

        public void RejectChanges() {
            dataTypeList.Clear();
            dataTypeList.AddRange(supportedTypes);
        }

        /// <summary>
        /// Every instance returns the same constant id.
        /// </summary>
        public string Id {
            get { return EXT_ID; }
        }

        public void AfterAttaching(INode g) {}

        public void AfterDetaching(INode o) {}

        public void OnStore(IPropertyWriter pw) {}

        public void OnRestore(IPropertyReader pr) {}

        public void AfterRestoring() {}

        public bool IsUsingStorage {
            get { return false; }
        }
    }
}
