/*
 * Supplies an in port with at most one accepted data type, exposed as an array for the base class.
 * Setting SupportedDataType raises the base change notification only when the type really changes;
 * the constructor sets it without notifying. Each instance gets its own extension id from a static
 * counter, and the extension hooks keep nothing.
 */
using System;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core {
    public class InPortSingleDataTypeProvider : InPortDataTypeProviderBase,
                                                IExtension<INode> {
        public const string EXT_ID = "DNCore:InPortSingleTypeProvider";
        private static readonly Type[] EMPTY_LIST = new Type[0];

        private static int idCnt;

        /// <summary>
        /// The first instance gets "DNCore:InPortSingleTypeProvider:0", the next ":1", and so on,
        /// so ids differ per instance.
        /// </summary>
        private readonly string extId = EXT_ID + ":" + idCnt++;
        private Type supportedDataType;

        public InPortSingleDataTypeProvider() {}

        public InPortSingleDataTypeProvider(Type type) {
            supportedDataType = type;
        }

        public Type SupportedDataType {
            get { return supportedDataType; }
            set {
                if (supportedDataType == value) {
                    return;
                }

                supportedDataType = value;
                OnSupportedDataTypesChanged();
            }
        }

        public override Type[] SupportedDataTypes {
            get {
                // Null gives the shared empty array; otherwise a new one-element array is built on
                // every call.
                return supportedDataType == null
                           ? EMPTY_LIST
                           : new[] {supportedDataType};
            }
        }

        public string Id {
            get { return extId; }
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
