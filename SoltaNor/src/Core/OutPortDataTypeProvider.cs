/*
 * Holds the single data type an out port produces and raises SupportedDataTypeChanged when it is
 * set to a different type; setting the same type again does nothing. Each instance gets its own id
 * numbered by a static counter, and the extension hooks store and restore nothing.
 */
using System;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core {
    public class OutPortDataTypeProvider : IOutPortDataTypeProvider, IExtension<INode> {
        public const string EXT_ID = "DNCore:OutPortTypeProvider";
        private static int idCnt;

        /// <summary>
        /// Successive instances get EXT_ID with ":0", ":1" and so on appended.
        /// </summary>
        private readonly string extId = EXT_ID + ":" + idCnt++;
        private Type supportedType;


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


        #region IOutPortDataTypeProvider Members

        public event EventHandler SupportedDataTypeChanged;

        public Type SupportedDataType {
            get { return supportedType; }
            set {
                if (supportedType == value) {
                    return;
                }

                supportedType = value;
                if (SupportedDataTypeChanged != null) {
                    SupportedDataTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion
    }
}
