/*
 * Script host contract: runs a script or function for an action, evaluates one for a condition,
 * and loads libraries.
 */
namespace SoltaNor.Ext.Gui
{
    public interface IShellProcessor<TAppCore>
    {
        void Execute<TContext>(string command, TAppCore appCore, TContext context);

        void CheckCondition<TContext>(string command, TAppCore appCore, TContext context, ConditionResult result);

        void LoadLibrary(string libPath);
    }
}
