/*
 * A worker that the host starts with its control handle and later stops; Running is read during
 * escalation.
 */
namespace MqUtilsNET
{
    public interface IMqServiceThread
    {
        bool Running { get; }

        void OnStart(IMqServiceControl service);

        void OnStop();
    }
}
