using System;
using System.ComponentModel;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// Passes everything on to the wrapped descriptor but shows the property as read-only.
    /// </summary>
    class ReadOnlyPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor inner;

        /// <summary>
        /// base(inner) copies the inner descriptor's name and attributes, so Name still matches and
        /// lookups by name keep working.
        /// </summary>
        public ReadOnlyPropertyDescriptor(PropertyDescriptor inner)
            : base(inner)
        {
            this.inner = inner;
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return inner.DisplayName; }
        }

        public override string Description
        {
            get { return inner.Description; }
        }

        public override bool CanResetValue(object component)
        {
            // Together with the empty ResetValue, this keeps the grid's reset command disabled and
            // without effect.
            return false;
        }

        public override Type ComponentType
        {
            get { return inner.ComponentType; }
        }

        public override object GetValue(object component)
        {
            return inner.GetValue(component);
        }

        public override Type PropertyType
        {
            get { return inner.PropertyType; }
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            // Any write through this descriptor throws, so callers must check IsReadOnly before
            // writing.
            throw new NotSupportedException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return inner.ShouldSerializeValue(component);
        }
    }
}
