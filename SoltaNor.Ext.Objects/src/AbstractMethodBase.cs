/*
 * Wraps a reflected method or constructor as a dataflow node. Each parameter becomes an in port,
 * ref and out parameters become out ports, non-static methods get an instance port, and non-void
 * results get a return port. Assigning MethodBase rebuilds these ports through InitPorts. Work
 * gathers one token per in port, calls the member by reflection, writes the return value and
 * by-ref results to the out ports, and then fires the trigger out port. Derived classes decide
 * which members are accepted, whether they are static, their return type and the return port id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Objects
{
    public abstract class AbstractMethodBase : AbstractWrapper
    {
        #region Felder

        /// <summary>
        /// Keyed by parameter so that Work can place each token at that parameter's Position in the
        /// argument array.
        /// </summary>
        private readonly Dictionary<ParameterInfo, InPort> inPortsByParam = new Dictionary<ParameterInfo, InPort>();
        
        /// <summary>
        /// Holds the out port of each ref or out parameter; after Invoke its value is read back
        /// from the same argument slot.
        /// </summary>
        private readonly Dictionary<ParameterInfo, OutPort> outPortsByParam = new Dictionary<ParameterInfo, OutPort>();
        
        private MethodBase methodBase;
        
        /// <summary>
        /// Created in Init. Work runs only when triggerIP allows it, and triggerOP fires only after
        /// a call that did not throw.
        /// </summary>
        private TriggerInPort triggerIP;
        private TriggerOutPort triggerOP;

        /// <summary>
        /// The instance and return ports take their data type from these providers, so InitPorts
        /// can change the type without replacing the port.
        /// </summary>
        private InPortSingleDataTypeProvider instanceTypeProvider;
        
        private InPort instanceIP;
        
        private OutPortDataTypeProvider returnTypeProvider;
        
        private OutPort returnOP;
        
        #endregion


        protected AbstractMethodBase()
        {
        }

        /// <summary>
        /// Init has already run from the base constructor, so the trigger ports and type providers
        /// exist before InitPorts uses them. A failing check throws here, and no ports are built.
        /// </summary>
        protected AbstractMethodBase(MethodBase methodBase)
        {
            CheckMethodBase(methodBase);
            this.methodBase = methodBase;
            InitPorts();
        }

        protected abstract void CheckMethodBase(MethodBase mI);

        public MethodBase MethodBase
        {
            get
            {
                return methodBase;
            }
            // A value that fails CheckMethodBase is only traced as warning 422; it is still stored
            // and its ports are built. Null skips the check and leaves no parameter ports.
            set
            {
                if (methodBase == value)
                    return;
                
                if (value != null)
                {                
                    try
                    {
                        CheckMethodBase(value);
                    }
                    catch (ArgumentException ae)
                    {
                        TraceWarning(422, Properties.Resources.AbstractMethodBase_InvalidMethodSelected, ae);
                    }
                }
                
                methodBase = value;
                
                InitPorts();
            }
        }

        protected override void Init()
        {
            base.Init();
            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
            
            instanceTypeProvider = new InPortSingleDataTypeProvider();
            returnTypeProvider = new OutPortDataTypeProvider();
        }

        /// <summary>
        /// Old parameter ports are taken out of Children before the maps are cleared, because after
        /// Clear they could no longer be found.
        /// </summary>
        protected override void InitPorts()
        {
            foreach (InPort iP in inPortsByParam.Values)
                Children.Remove(iP);

            foreach (OutPort oP in outPortsByParam.Values)
                Children.Remove(oP);
            
            inPortsByParam.Clear();
            outPortsByParam.Clear();

            // ReSharper disable HeuristicUnreachableCode
            if (methodBase != null)
            {
                int i = 0;
                foreach (ParameterInfo pInf in methodBase.GetParameters())
                {
                    ++i;
                    // Plain and ref parameters pass here, since a ref parameter has IsOut false.
                    // The in port gets the element type, so a ref int parameter x yields an int
                    // port "in_x" plus an int out port "out_x".
                    if (pInf.IsIn || !pInf.IsOut)
                    {
                        var t = pInf.ParameterType;
                        
                        InPort iP = new InPort(this, "in_" + pInf.Name, t.IsByRef ? t.GetElementType() : t);
                        inPortsByParam.Add(pInf, iP);
                        if (t.IsByRef)
                        {
                            OutPort oP = new OutPort(this, "out_" + pInf.Name, t.GetElementType());
                            outPortsByParam.Add(pInf, oP);
                        }
                    }
                    else
                    {
                        // Pure out parameters are named by their one-based position in two digits:
                        // the third parameter gives "out_03".
                        OutPort oP = new OutPort(this, string.Format("out_{0:00}", i), pInf.ParameterType.GetElementType());
                        outPortsByParam.Add(pInf, oP);
                    }
                }

                if (!IsMethodStatic)
                {
                    // The instance and return ports are created once and kept while needed; only
                    // their provider's type changes between methods.
                    if (instanceIP == null)
                        instanceIP = new InPort(this, "instance", instanceTypeProvider);
                    instanceTypeProvider.SupportedDataType = methodBase.ReflectedType;
                }
                else if (instanceIP != null)
                {
                    Children.Remove(instanceIP);
                    instanceIP = null;
                }
                    
                Type rt = ReturnType;
                if ((rt != null) && (rt != typeof(void)))
                {
                    if (returnOP == null)
                        returnOP = new OutPort(this, ReturnOutPortId, returnTypeProvider);
                    returnTypeProvider.SupportedDataType = rt;
                }
                else if (returnOP != null)
                {
                    Children.Remove(returnOP);
                    returnOP = null;
                }
                    
                ClrTools.ConfigNodesParallelisation(this, MethodBase.ReflectedType);
            }
            else
            {
                // With no method the providers are cleared, but the instance and return ports are
                // left in place.
                instanceTypeProvider.SupportedDataType = null;
                returnTypeProvider.SupportedDataType = null;
            }
            // ReSharper restore HeuristicUnreachableCode

            UpdateVisualization();
            Activate();
        }
        
        protected abstract string ReturnOutPortId { get; }
        
        protected abstract Type ReturnType { get; }
        
        protected abstract bool IsMethodStatic { get; }
        
        public override void OnDefaultCommand()
        {
            OnCommand("work");
        }

        public override void OnCommand(string command)
        {
            if (command == "work")
                Activate();
        }

        public override void Work(TokenSet ts)
        {
            if (methodBase == null)
                return;

            if (!triggerIP.IsWorkingAllowed)
                return;
            // The trigger token is left out of the minimum, so the state reflects only the data
            // tokens.
            ts.ExcludeFromMinMaxCalculation(triggerIP.Name);

            // A set of at most one token counts as Valid; otherwise the weakest token state
            // decides. A state not above NotSet skips the call.
            TokenState state = ts.Count > 1 ? ts.MinTokenState : TokenState.Valid;
            
            ParameterInfo[] pInfs = methodBase.GetParameters();
            object[] args = new object[pInfs.Length];
            
            object instObj = null;
            
            if (state > TokenState.NotSet)
            {
                foreach (KeyValuePair<ParameterInfo, InPort> kvp in inPortsByParam)
                {
                    Token token = ts[kvp.Value];
                    // Slots of pure out parameters stay null. During Invoke, reflection writes all
                    // ref and out results back into args.
                    args[kvp.Key.Position] = token.GetValue<object>(null); 
                }

                if (instanceIP != null)
                {
                    instObj = ts[instanceIP].Value;
                    // A non-static method is never called without an instance, and no output is
                    // produced in that case.
                    if (instObj == null)
                        return;
                }
            }
            else
            {
                // Only the return port is marked not set here; the out ports keep their previous
                // tokens.
                if (returnOP != null)
                    returnOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }
                                 
            try
            {
                object ret;

                // A constructor needs no instance, and the new object becomes the return value.
                var cI = methodBase as ConstructorInfo;
                if (cI != null)
                    ret = cI.Invoke(args);
                else
                {
                    TraceVerbose(0, Properties.Resources.AbstractMethodBase_TryToCallMethod);
                    ret = methodBase.Invoke(instObj, args);
                }
                
                if (returnOP != null)
                    returnOP.UpdateToken(ret, state, ts.StreamOfSet, ts.IndexOfSet);
                foreach (KeyValuePair<ParameterInfo, OutPort> kvp in outPortsByParam)
                    kvp.Value.UpdateToken(args [kvp.Key.Position], state, ts.StreamOfSet, ts.IndexOfSet);

                triggerOP.Trigger(ts);
            }
            catch (TargetInvocationException ex)
            {             
                // When the called member itself throws and a return port exists, that port and
                // every out port are marked not set for this token set. The trigger out port is
                // not fired.
                if (returnOP != null)
                {
                    returnOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                    foreach(OutPort oP in outPortsByParam.Values)
                        oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                }
                TraceWarning(423, Properties.Resources.AbstractMethodBase_MethodInvocationFailed, ex);
            }
            catch (Exception exc)
            {
                // Other failures, such as an argument of the wrong type, are traced and leave all
                // outputs untouched.
                TraceWarning(423, Properties.Resources.AbstractMethodBase_MethodInvocationFailed, exc);
            }
        }
        
        protected override Image GetInteractionSymbol1()
        {
            return GetSymbol("Method");
        }

        protected override Image GetInteractionSymbol2()
        {
            return null;
        }

        protected override string GetTextLine1()
        {
            // Empty when no method is set; otherwise the caption of the reflected type's
            // namespace.
            return MethodBase == null ? "" : ClrTools.GetNamespaceCaption(MethodBase.ReflectedType.Namespace);
        }
    }
}
