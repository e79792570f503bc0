/*
 * Delegate shapes for command actions and conditions; conditions report through a mutable
 * ConditionResult instead of a return value.
 */
namespace SoltaNor.Ext.Gui
{
    public delegate void ActionHandler<TAppCore, TContext>(TAppCore appCore, TContext context);

    public delegate void ConditionHandler<TAppCore, TContext>(TAppCore appCore, TContext context, ConditionResult result);

    public class ConditionResult
    {
        public bool Value { get; set; }
    }
}
