/*
 * Wraps CLR reflection members as dataflow nodes: instance and static methods, and instance and
 * static property getters and setters. Each class validates the member it receives through a
 * ClrTools check and restricts its selector to static or non-static members. InitPorts then sets
 * the types its ports accept from the member's types. At run time Work reads tokens from the
 * incoming TokenSet and calls GetValue or SetValue through reflection. On success it pushes any
 * result to the value out port and fires triggerOP; an exception thrown inside the member leaves a
 * getter's output unset and is ignored by setters, while other failures are traced as warnings.
 */
using System;
using System.Drawing;
using System.Reflection;

using SoltaNor.Core;
using SoltaNor.Ext.Objects;
using SoltaNor.Lib.Objects.Properties;
using SoltaNor.Model;
using SoltaNor.Persistence;
using Properties = SoltaNor.Lib.Objects.Properties;

namespace SoltaNor.Lib.Objects
{
	/// <summary>
	/// A IMethod wrapper that represents a method that can be invoked with a CLR instance
	/// and that reflects the arguments to the method as input ports.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NMethod : AbstractMethod
	{
		public new static NMethod Creator(MemberInfo memberInfo)
		{
			// The cast is unchecked, so passing a member that is not a MethodInfo throws
			// InvalidCastException here rather than an argument error.
			return new NMethod((MethodInfo)memberInfo);
		}

		public NMethod()
			: base()
		{
		}

		public NMethod(MethodInfo methodInfo)
			: base(methodInfo)
		{
		}

		/// <summary>
		/// Rejects null and constructors (a ConstructorInfo is a MethodBase but not a MethodInfo),
		/// then lets ClrTools.CheckMethod judge the method with static set to false; its error text
		/// becomes the exception message.
		/// </summary>
		protected override void CheckMethodBase(MethodBase mI)
		{
			if (mI == null)
				throw new ArgumentNullException("mI");

			if (!(mI is MethodInfo))
				throw new ArgumentException(Properties.Resources.NMethod_CheckMethodBase_MethodIsConstructor, "mI");

			string errorText;
			if (!ClrTools.CheckMethod((MethodInfo)mI, false, out errorText))
				throw new ArgumentException(errorText, "mI");
		}

		/// <summary>
		/// Reports the wrapped method as non-static, in line with the false passed to
		/// ClrTools.CheckMethod and the selector filter below.
		/// </summary>
		protected override bool IsMethodStatic
		{
			get { return false; }
		}

		protected override void InitSelector(MethodSelector selector)
		{
			base.InitSelector(selector);
			// Set after the base call so this value is the one that remains on the selector.
			selector.MustBeStatic = false;
		}
	}

	/// <summary>
	/// A IMethod wrapper that represents a static CLR method that can be invoked without
	/// an instance and that reflects the arguments to the method as input ports.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NStaticMethod : AbstractMethod
	{
		public new static NStaticMethod Creator(MemberInfo memberInfo)
		{
			return new NStaticMethod((MethodInfo)memberInfo);
		}

		public NStaticMethod()
			: base()
		{
		}

		public NStaticMethod(MethodInfo methodInfo)
			: base(methodInfo)
		{
		}

		protected override void CheckMethodBase(MethodBase mI)
		{
			if (mI == null)
				throw new ArgumentNullException("mI");

			if (!(mI is MethodInfo))
				throw new ArgumentException(Properties.Resources.NStaticMethod_MethodIsConstructor, "mI");

			string errorText;
			// Unlike NMethod, true is passed here, so only static methods pass the check.
			if (!ClrTools.CheckMethod((MethodInfo)mI, true, out errorText))
				throw new ArgumentException(errorText, "mI");
		}

		protected override bool IsMethodStatic
		{
			get { return true; }
		}

		protected override void InitSelector(MethodSelector selector)
		{
			base.InitSelector(selector);
			selector.MustBeStatic = true;
		}

		protected override Image GetInteractionSymbol1()
		{
			return GetSymbol("Method_Static");
		}
	}

	/// <summary>
	/// Represents the get method of a non-static CLR property.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NGet : AbstractProperty
	{
		/// <summary>
		/// The type providers are attached as extensions in Init, but their SupportedDataType stays
		/// null until InitPorts runs with a known property.
		/// </summary>
		private InPortSingleDataTypeProvider instanceTypeProvider = null;
		private InPort instanceIP = null;
		private OutPortDataTypeProvider valueTypeProvider = null;
		private OutPort valueOP = null;

		public new static NGet Creator(MemberInfo memberInfo)
		{
			return new NGet((PropertyInfo)memberInfo);
		}

		public NGet()
			: base()
		{
		}

		public NGet(PropertyInfo propertyInfo)
			: base(propertyInfo)
		{
		}

		protected override void Init()
		{
			base.Init();
			// Each provider is assigned to its field inside the AttachExtension call, so the port
			// built on the next line receives a non-null provider.
			AttachExtension(instanceTypeProvider = new InPortSingleDataTypeProvider());
			instanceIP = new InPort(this, "instance", instanceTypeProvider);
			AttachExtension(valueTypeProvider = new OutPortDataTypeProvider());
			valueOP = new OutPort(this, "value", valueTypeProvider);
		}

		protected override void CheckPropertyInfo(PropertyInfo pI)
		{
			if (pI == null)
				throw new ArgumentNullException("pI");

			string errorText;
			if (!ClrTools.CheckPropertyGet(pI, false, out errorText))
				throw new ArgumentException(errorText, "pI");
		}

		protected override void InitPorts()
		{
			if (Property != null)
			{
				// The instance port accepts the ReflectedType (the type the PropertyInfo was
				// obtained through), and the value port carries the property's own type.
				instanceTypeProvider.SupportedDataType = Property.ReflectedType;
				valueTypeProvider.SupportedDataType = Property.PropertyType;
				ClrTools.ConfigNodesParallelisation(this, Property.ReflectedType);
			}
			else
			{
				// With no property bound, both providers are cleared, so the ports advertise no
				// data type.
				instanceTypeProvider.SupportedDataType = null;
				valueTypeProvider.SupportedDataType = null;
			}

			UpdateVisualization();
		}

		protected override void InitSelector(PropertySelector selector)
		{
			selector.MustBeStatic = false;
			selector.Writeable = false;
		}

		public override void Work(TokenSet ts)
		{
			if (Property == null)
				return;

			if (!triggerIP.IsWorkingAllowed)
				return;

			// The trigger port is left out of the minimum, so only the instance token's state
			// decides the state of the produced value.
			ts.ExcludeFromMinMaxCalculation(triggerIP.Name);
			TokenState state = ts.MinTokenState;

			if (state != TokenState.NotSet)
			{
				Token t = ts[instanceIP];
				// A null instance falls through to the final line, which marks the output NotSet
				// instead of invoking the getter.
				if (t.Value != null)
				{
					object targetObject = ts[instanceIP].Value;
					try
					{
						// If the getter itself throws, reflection wraps the exception in a
						// TargetInvocationException; the catch below then marks the output NotSet
						// and does not fire the trigger.
						object value = Property.GetValue(targetObject, EMPTY_OBJECT_ARRAY);
						valueOP.UpdateToken(value, state, ts.StreamOfSet, ts.IndexOfSet);
						triggerOP.Trigger(ts);
					}
					catch (TargetInvocationException) { valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet); }
					catch (Exception e)
					{
						// Any other failure, such as a target of the wrong type, is only traced;
						// the output token is left unchanged and the trigger does not fire.
						TraceWarning(438, Properties.Resources.NGet_GettingPropertyFailed, e);
					}
					return;
				}
			}
			valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}

		protected override Image GetInteractionSymbol1()
		{
			// The read-only symbol is chosen only when a property is bound and has no setter; an
			// unbound node shows the plain symbol.
			return GetSymbol(Property != null && !Property.CanWrite ? "Properties_Readonly" : "Properties");
		}

		protected override Image GetInteractionSymbol2()
		{
			// The second symbol appears only when the property could also be written.
			if (Property != null && Property.CanWrite)
				return GetSymbol("Pull");
			else
				return null;
		}
	}

	/// <summary>
	/// Writes a non-static CLR property on the object arriving at the instance port, using the
	/// value from the value port; it has no data output.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NSet : AbstractProperty
	{
		private InPortSingleDataTypeProvider instanceTypeProvider = null;
		private InPort instanceIP = null;
		private InPortSingleDataTypeProvider valueTypeProvider = null;
		private InPort valueIP = null;

		public new static NSet Creator(MemberInfo memberInfo)
		{
			return new NSet((PropertyInfo)memberInfo);
		}

		public NSet()
			: base()
		{
		}

		public NSet(PropertyInfo propertyInfo)
			: base(propertyInfo)
		{
		}

		protected override void Init()
		{
			base.Init();
			AttachExtension(instanceTypeProvider = new InPortSingleDataTypeProvider());
			instanceIP = new InPort(this, "instance", instanceTypeProvider);
			AttachExtension(valueTypeProvider = new InPortSingleDataTypeProvider());
			valueIP = new InPort(this, "value", valueTypeProvider);
		}

		protected override void CheckPropertyInfo(PropertyInfo pI)
		{
			if (pI == null)
				throw new ArgumentNullException("pI");

			string errorText;
			if (!ClrTools.CheckPropertySet(pI, false, out errorText))
				throw new ArgumentException(errorText, "pI");
		}

		protected override void InitPorts()
		{
			if (Property != null)
			{
				instanceTypeProvider.SupportedDataType = Property.ReflectedType;
				valueTypeProvider.SupportedDataType = Property.PropertyType;
				ClrTools.ConfigNodesParallelisation(this, Property.ReflectedType);
			}
			else
			{
				instanceTypeProvider.SupportedDataType = null;
				valueTypeProvider.SupportedDataType = null;
			}

			UpdateVisualization();
		}

		protected override void InitSelector(PropertySelector selector)
		{
			selector.MustBeStatic = false;
			selector.Writeable = true;
		}

		public override void Work(TokenSet ts)
		{
			if (Property == null)
				return;

			if (!triggerIP.IsWorkingAllowed)
				return;

			ts.ExcludeFromMinMaxCalculation(triggerIP.Name);
			TokenState state = ts.MinTokenState;

			// The minimum spans both the instance and the value ports, so both must be set; the
			// value itself may still be null and is passed to SetValue as is.
			if (state > TokenState.NotSet && ts[instanceIP].Value != null)
			{
				object targetObject = ts[instanceIP].Value;
				object value = ts[valueIP].Value;
				// Errors thrown inside the setter are swallowed without a trace; in every failure
				// case the trigger does not fire.
				try
				{
					Property.SetValue(targetObject, value, EMPTY_OBJECT_ARRAY);
					triggerOP.Trigger(ts);
				}
				catch (TargetInvocationException) { }
				catch (Exception e)
				{
					TraceWarning(440, Properties.Resources.NSet_SettingPropertyFailed, e);
				}
			}
		}

		protected override Image GetInteractionSymbol2()
		{
			return GetSymbol("Push");
		}
	}

	/// <summary>
	/// Represents a static get method of a CLR property.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NStaticGet : AbstractProperty
	{
		/// <summary>
		/// A static getter needs no instance, so the value output is its only data port.
		/// </summary>
		private OutPortDataTypeProvider valueTypeProvider = null;
		private OutPort valueOP = null;

		public new static NStaticGet Creator(MemberInfo memberInfo)
		{
			return new NStaticGet((PropertyInfo)memberInfo);
		}

		public NStaticGet()
			: base()
		{
		}

		public NStaticGet(PropertyInfo propertyInfo)
			: base(propertyInfo)
		{
		}

		protected override void Init()
		{
			base.Init();
			AttachExtension(valueTypeProvider = new OutPortDataTypeProvider());
			valueOP = new OutPort(this, "value", valueTypeProvider);
		}

		protected override void CheckPropertyInfo(PropertyInfo pI)
		{
			if (pI == null)
				throw new ArgumentNullException("pI");

			string errorText;
			// The true argument requires the property to be static and readable.
			if (!ClrTools.CheckPropertyGet(pI, true, out errorText))
				throw new ArgumentException(errorText, "pI");
		}

		protected override void InitSelector(PropertySelector selector)
		{
			selector.MustBeStatic = true;
			selector.Writeable = false;
		}

		protected override void InitPorts()
		{
			valueTypeProvider.SupportedDataType = (Property != null ? Property.PropertyType : null);
			UpdateVisualization();
			// Activate is called once the port type is set; the node has no data input whose
			// tokens it would have to wait for.
			Activate();
		}

		public override void Work(TokenSet ts)
		{
			if (Property == null)
				return;

			if (!triggerIP.IsWorkingAllowed)
				return;

			try
			{
				// A null target is passed because the property is static, and the token is always
				// marked Valid since no input token can lower its state.
				object value = Property.GetValue(null, EMPTY_OBJECT_ARRAY);
				valueOP.UpdateToken(value, TokenState.Valid, ts.StreamOfSet, ts.IndexOfSet);
				triggerOP.Trigger(ts);
			}
			catch (TargetInvocationException) { valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet); }
			catch (Exception e)
			{
				TraceWarning(441, Properties.Resources.NStaticGet_GettingStaticPropertyFailed, e);
			}
		}

		protected override Image GetInteractionSymbol1()
		{
			return GetSymbol(Property != null && !Property.CanWrite ? "Properties_Readonly_Static" : "Properties_Static");
		}

		protected override Image GetInteractionSymbol2()
		{
			if (Property != null && Property.CanWrite)
				return GetSymbol("Pull");
			else
				return null;
		}

		/// <summary>
		/// The trigger token is posted only after base.OnRestore has completed.
		/// </summary>
		public override void OnRestore(IPropertyReader pr)
		{
			base.OnRestore(pr);
			triggerIP.UpdateToken(new Token(ControlTrigger.Instance));   // Trigger once to ensure all following nodes become active if all required ports are connected.
		}
	}

	/// <summary>
	/// Represents the static set method of a CLR property.
	/// </summary>
	[ResourceNodeInfo("CLR")]
	public class NStaticSet : AbstractProperty
	{
		/// <summary>
		/// The value in port is the only data port; no instance is needed for a static property.
		/// </summary>
		private InPortSingleDataTypeProvider valueTypeProvider = null;
		private InPort valueIP = null;

		public new static NStaticSet Creator(MemberInfo memberInfo)
		{
			return new NStaticSet((PropertyInfo)memberInfo);
		}

		public NStaticSet()
			: base()
		{
		}

		public NStaticSet(PropertyInfo propertyInfo)
			: base(propertyInfo)
		{
		}

		protected override void Init()
		{
			base.Init();
			AttachExtension(valueTypeProvider = new InPortSingleDataTypeProvider());
			valueIP = new InPort(this, "value", valueTypeProvider);
		}

		protected override void CheckPropertyInfo(PropertyInfo pI)
		{
			if (pI == null)
				throw new ArgumentNullException("pI");

			string errorText;
			if (!ClrTools.CheckPropertySet(pI, true, out errorText))
				throw new ArgumentException(errorText, "pI");
		}

		protected override void InitPorts()
		{
			// Only the value type needs setting, and unlike NStaticGet no Activate call follows.
			valueTypeProvider.SupportedDataType = (Property != null ? Property.PropertyType : null);
			UpdateVisualization();
		}

		protected override void InitSelector(PropertySelector selector)
		{
			selector.MustBeStatic = true;
			selector.Writeable = true;
		}

		public override void Work(TokenSet ts)
		{
			if (Property == null)
				return;

			if (!triggerIP.IsWorkingAllowed)
				return;

			// Only the value token is checked, with no minimum over ports; any state other than
			// NotSet, including a token whose value is null, leads to a write.
			Token t = ts[valueIP];
			if (t.State != TokenState.NotSet)
			{
				try
				{
					// Errors raised inside the setter are silently dropped, while other failures
					// are traced; in either case the trigger does not fire.
					Property.SetValue(null, t.Value, EMPTY_OBJECT_ARRAY);
					triggerOP.Trigger(ts);
				}
				catch (TargetInvocationException) { }
				catch (Exception e)
				{
					TraceWarning(443, Properties.Resources.NStaticSet_SettingStaticPropertyFailed, e);
				}
			}
		}

		protected override Image GetInteractionSymbol1()
		{
			// The symbol does not depend on the property, since every bound static setter is
			// writable.
			return GetSymbol("Properties_Static");
		}

		protected override Image GetInteractionSymbol2()
		{
			return GetSymbol("Push");
		}
	}
}
