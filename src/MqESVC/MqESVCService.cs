/*
 * Main blocks on one event, and whichever source sets it first ends the wait. The engine is then
 * stopped from the main thread.
 */
using System;
using System.Threading;

using MqEvaluatorCore;
using MqUtilsNET;

namespace MqESVC
{
    // The service host: runs the evaluator engine until Ctrl+C, or until the engine stops the service.
    public class MqESVCService : IMqServiceControl
    {
        private ManualResetEvent stopped = new ManualResetEvent(false);

        public void StopService()
        {
            // The event stays set, so a stop requested before Main waits, or requested twice,
            // still ends the wait once.
            stopped.Set();
        }

        public static void Main()
        {
            MqESVCService service = new MqESVCService();
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                // Cancelling keeps the process alive, so OnStop still runs after the wait.
                e.Cancel = true;
                service.StopService();
            };

            MqEvaluatorEngine engine = new MqEvaluatorEngine();
            engine.OnStart(service);
            service.stopped.WaitOne();
            engine.OnStop();
        }
    }
}
