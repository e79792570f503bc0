/*
 * User control for picking a method. A TypeSelector chooses the type, and a drop-down lists that
 * type's methods sorted by caption, limited to static ones when MustBeStatic is set. Picking an
 * entry or assigning Method raises MethodSelected. The methods list and the combo items hold the
 * same captions in the same order, and a selection is mapped back to its MethodInfo by comparing
 * captions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Ext.Objects
{
    public partial class MethodSelector : UserControl
    {
        #region Felder

        private Type type;

        private MethodInfo methodInfo;

        /// <summary>
        /// Guards the Method setter against re-entry: if setting the type selector or the combo's
        /// selected item calls back into the setter, the inner call returns at once.
        /// </summary>
        private volatile bool isSettingMethod;

        private bool mustBeStatic;

        private readonly List<MethodInfo> methods = new List<MethodInfo>();

        #endregion

        public event EventHandler MethodSelected;

        public MethodSelector()
        {
            InitializeComponent();
        }

        public Type Type
        {
            get
            {
                return type;
            }
            set
            {
                if (type == value)
                    return;

                type = value;
                InitMethods();

                // The method label and list stay disabled until a type is chosen.
                bool enabled = Type != null;
                lblMethod.Enabled = enabled;
                cmbMethod.Enabled = enabled;
            }
        }

        public MethodInfo Method
        {
            get
            {
                return methodInfo;
            }
            set
            {
                if (methodInfo == value || isSettingMethod)
                    return;

                isSettingMethod = true;
                methodInfo = value;
                if (methodInfo != null)
                {
                    typeSelector.Type = methodInfo.ReflectedType;
                    cmbMethod.SelectedItem = ClrTools.GetMethodCaption(methodInfo, false);
                }
                else
                {
                    cmbMethod.SelectedIndex = -1;
                }

                try
                {
                    // An exception from a handler is logged and rethrown; finally still clears the
                    // guard so that later assignments work.
                    OnMethodSelected();
                }
                catch (Exception ex)
                {
                    CoreTrace.Error(100204, Properties.Resources.MethodSelector_ErrorWhileFiringMethodSelectedEvent, ex);
                    throw;
                }
                finally
                {
                    isSettingMethod = false;
                }
            }
        }

        public bool MustBeStatic
        {
            get
            {
                return mustBeStatic;
            }
            set
            {
                if (mustBeStatic == value)
                    return;

                mustBeStatic = value;
                InitMethods();
            }
        }

        protected void OnMethodSelected()
        {
            var handler = MethodSelected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void InitMethods()
        {
            methods.Clear();
            if (Type != null)
            {
                foreach (MethodInfo mI in GoodMethods(Type))
                {
                    // Duplicates from the lookup are dropped so that each method is listed once.
                    if (!methods.Contains(mI))
                        methods.Add(mI);
                }
            }

            methods.Sort((m1, m2) => ClrTools.GetMethodCaption(m1, false).CompareTo(ClrTools.GetMethodCaption(m2, false)));

            cmbMethod.Items.Clear();
            methods.ForEach(mI => cmbMethod.Items.Add(ClrTools.GetMethodCaption(mI, false)));

            // A selected method that is no longer offered after a type or static change is
            // cleared, which raises MethodSelected with a null Method.
            if (Method != null && !methods.Contains(Method))
                Method = null;

            if (Method != null)
                cmbMethod.SelectedItem = ClrTools.GetMethodCaption(Method, false);
        }

        private IEnumerable<MethodInfo> GoodMethods(Type t)
        {
            return ClrTools.GetMethods(t, mustBeStatic);
        }

        private void typeSelector_TypeSelected(object sender, EventArgs e)
        {
            Type = typeSelector.Type;
        }

        private void cmbMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (MethodInfo mI in methods)
            {
                // A cleared selection matches nothing. If two methods share a caption, the first
                // in sorted order is chosen.
                if (ClrTools.GetMethodCaption(mI, false).Equals(cmbMethod.SelectedItem))
                {
                    Method = mI;
                    return;
                }
            }
        }
    }
}
