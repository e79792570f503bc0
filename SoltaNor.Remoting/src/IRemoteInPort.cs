/*
 * Input port contract that adds only a queue flag to IRemotePort.
 */
namespace SoltaNor.Remoting
{
    public interface IRemoteInPort : IRemotePort
    {
        bool HasQueue { get; }
    }
}
