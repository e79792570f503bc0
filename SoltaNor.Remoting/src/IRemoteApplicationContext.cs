/*
 * Contract for running a script and getting its string result.
 */
namespace SoltaNor.Remoting
{
    public interface IRemoteApplicationContext
    {
        string ExecuteScript(string script);
    }
}
