/*
 * Output port contract that adds Fire to the shared IRemotePort members.
 */
namespace SoltaNor.Remoting
{
    public interface IRemoteOutPort : IRemotePort
    {
        void Fire();
    }
}
