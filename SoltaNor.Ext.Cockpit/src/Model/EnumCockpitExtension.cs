using System;
using SoltaNor.Core;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// This input extension provides enums.
    /// </summary>
    public class EnumCockpitExtension : TypedCockpitInputExtension<Enum>, IOutPortDataTypeProvider
    {
        /// <summary>
        /// Gets or sets the <see cref="Type"/> that describes how the values of this extension can
        /// be used for assignment.
        /// </summary>
        public Type EnumType
        {
            get { return this.enumType; }
            set
            {
                // Setting the same type again raises no SupportedDataTypeChanged.
                if (this.enumType == value)
                    return;
                this.enumType = value;
                this.OnSupportedDataTypeChanged();
            }
        }
        private Type enumType;

        public override void OnStore(Persistence.IPropertyWriter pw)
        {
            base.OnStore(pw);

            if (this.EnumType != null)
            {
                // The assembly-qualified name lets Type.GetType find the enum outside this
                // assembly.
                pw.WriteProperty("enumType", this.EnumType.AssemblyQualifiedName);
                if (this.Value != null)
                    pw.WriteProperty("value", this.Value.ToString());
            }
        }

        public override void OnRestore(Persistence.IPropertyReader pr)
        {
            base.OnRestore(pr);

            if (pr.ContainsProperty("enumType"))
            {
                string typeName = pr.ReadPropertyAsString("enumType", null);
                if (typeName != null)
                    this.EnumType = Type.GetType(typeName, false);
            }

            // The type must be restored first because the name can only be parsed against it.
            if (this.EnumType != null && pr.ContainsProperty("value"))
            {
                string values = pr.ReadPropertyAsString("value", null);
                bool success = false;
                if (values != null)
                {
                    Enum e = null;
                    try
                    {
                        // Enum.Parse also accepts comma-separated names and numeric strings. An
                        // unknown name throws ArgumentException, and the value stays unchanged.
                        e = (Enum)Enum.Parse(this.EnumType, values);
                        success = true;
                    }
                    catch (ArgumentException)
                    {
                        // ignore
                    }
                    if (success)
                    {
                        this.UpdateValue(e);
                        // UpdateValue publishes only with AutoPublish on, so this publishes the
                        // restored value in the other case.
                        if (!this.AutoPublish.Value)
                            this.OnValuePublishing();
                    }
                }
            }
        }

        /// <summary>
        /// Raised as soon as the supported data type has been changed.
        /// </summary>
        public event EventHandler SupportedDataTypeChanged;

        /// <summary>
        /// Called by a subclass to indicate that the supported data type has been changed. Fires the
        /// <see cref="SupportedDataTypeChanged"/> event.
        /// </summary>
        protected void OnSupportedDataTypeChanged()
        {
            if (this.SupportedDataTypeChanged != null)
                this.SupportedDataTypeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the <see cref="EnumType"/> member value.
        /// </summary>
        public Type SupportedDataType
        {
            // The out port type follows EnumType, and is null until a type is set or restored.
            get { return this.EnumType; }
        }
    }
}
