/*
 * The host side a worker calls to ask the service to stop.
 */
namespace MqUtilsNET
{
    public interface IMqServiceControl
    {
        void StopService();
    }
}
