/*
 * Input extension holding a double, with settings for minimum (default 0), maximum (default 100),
 * display style (default slider) and decimal places (default 0). The number itself is saved under
 * "value" after the base state. On restore, if that key is present, the number is put back and
 * then published straight away. Settings are listed after the base ones, with the style first.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Cockpit.Model {
    public class NumericCockpitExtension : TypedCockpitInputExtension<double> {

        #region Private Members

        private static readonly CockpitProperty<double> minProperty =
            new CockpitProperty<double>("min", 0,
                CockpitPersistence.ReadDouble, CockpitPersistence.WriteDouble, 10);

        private static readonly CockpitProperty<double> maxProperty =
            new CockpitProperty<double>("max", 100,
                CockpitPersistence.ReadDouble, CockpitPersistence.WriteDouble, 11);

        private static readonly CockpitProperty<NumericStyle> styleProperty =
            new CockpitProperty<NumericStyle>("style", NumericStyle.Slider,
                CockpitPersistence.ReadEnum<NumericStyle>, CockpitPersistence.WriteEnum<NumericStyle>, 13);

        /// <summary>
        /// Stored as a byte, so the number of decimal places is limited to 0–255 and cannot be
        /// negative.
        /// </summary>
        private static readonly CockpitProperty<byte> decimalPlacesProperty =
            new CockpitProperty<byte>("decimalPlaces", 0,
                CockpitPersistence.ReadByte, CockpitPersistence.WriteByte, 14);
       

        #endregion

        #region Properties Declarations

        public readonly CockpitPropertyInstance<double>
            Min = new CockpitPropertyInstance<double>(minProperty);

        public readonly CockpitPropertyInstance<double>
            Max = new CockpitPropertyInstance<double>(maxProperty);

        public readonly CockpitPropertyInstance<NumericStyle>
            Style = new CockpitPropertyInstance<NumericStyle>(styleProperty);

        public readonly CockpitPropertyInstance<byte>
            DecimalPlaces = new CockpitPropertyInstance<byte>(decimalPlacesProperty);

        #endregion

        /// <summary>
        /// Style is listed before Min and Max even though its property was declared with a higher
        /// trailing number.
        /// </summary>
        public override IEnumerable<ICockpitPropertyInstance> GetProperties() {
            foreach (ICockpitPropertyInstance p in base.GetProperties()) {
                yield return p;
            }

            yield return Style;
            yield return Min;
            yield return Max;
            yield return DecimalPlaces;
        }

        public override void OnStore(SoltaNor.Persistence.IPropertyWriter pw) {
            base.OnStore(pw);
            // A double is never null, so "value" is always written, even when it is still 0.
            pw.WriteProperty("value", Value);
        }

        public override void OnRestore(SoltaNor.Persistence.IPropertyReader pr) {
            base.OnRestore(pr);

            if (pr.ContainsProperty("value")) {
                // The current Value is passed as the read's fallback argument.
                UpdateValue(pr.ReadPropertyAsDouble("value", Value));
                // Publishing happens whatever AutoPublish is set to, unlike the string extension,
                // which publishes here only when AutoPublish is off.
                OnValuePublishing();
            }
        }


    }
}
