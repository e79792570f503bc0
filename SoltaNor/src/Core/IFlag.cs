/*
 * A named flag paired with the TokenState it currently carries.
 */
namespace SoltaNor.Core
{
    public interface IFlag 
    {
        string FlagName { get; }
        TokenState FlagState { get; }
    }
}
