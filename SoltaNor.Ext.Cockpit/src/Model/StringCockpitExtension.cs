/*
 * Input extension holding a string, with settings for maximum length (default 0) and multiline
 * (default off). The text is saved under "value" after the base state. On restore it is read back
 * with the current text as fallback. It is then published explicitly only when AutoPublish is
 * false.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Persistence;

using SoltaNor;
using PropertyGrid = System.Windows.Forms.PropertyGrid;

namespace SoltaNor.Ext.Cockpit.Model {
    public class StringCockpitExtension : TypedCockpitInputExtension<string> {

        /// <summary>
        /// Persisted as a 32-bit integer under "maxLength".
        /// </summary>
        private static readonly CockpitProperty<int> maxLengthProperty =
            new CockpitProperty<int>("maxLength", 0, 
                CockpitPersistence.ReadInt32, CockpitPersistence.WriteInt32, 10);

        private static readonly CockpitProperty<bool> multilineProperty = 
            new CockpitProperty<bool>("multiline", false,
                CockpitPersistence.ReadBoolean, CockpitPersistence.WriteBoolean, 11);

        #region Properties Declarations

        public readonly CockpitPropertyInstance<int>
            MaxLength = new CockpitPropertyInstance<int>(maxLengthProperty);

        public readonly CockpitPropertyInstance<bool>
            Multiline = new CockpitPropertyInstance<bool>(multilineProperty);

        #endregion

        public override IEnumerable<ICockpitPropertyInstance> GetProperties() {
            foreach (ICockpitPropertyInstance p in base.GetProperties()) {
                yield return p;
            }

            yield return MaxLength;
            yield return Multiline;
        }



        public override void OnStore(SoltaNor.Persistence.IPropertyWriter pw) {
            base.OnStore(pw);

            // The value is written even when it is null or empty.
            pw.WriteProperty("value", Value);
        }

        public override void OnRestore(SoltaNor.Persistence.IPropertyReader pr) {
            base.OnRestore(pr);

            if (pr.ContainsProperty("value")) {
                UpdateValue(pr.ReadPropertyAsString("value", Value));
                // The explicit publish is limited to the case where AutoPublish is off. With
                // AutoPublish on, no publish call is made here.
                if (!AutoPublish.Value) {
                    OnValuePublishing();
                }
            }
        }
    }
}
