// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: counts tasks the UI thread queued that have not finished (the app's database calls
// run on the thread pool; from the runtime's task events), so that "let background work settle"
// waits for them too.
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using System.Threading;

namespace CylaRen.Host.Platform
{
    public static class TaskWatch
    {
        private static readonly ConcurrentDictionary<int, bool> running = new ConcurrentDictionary<int, bool>();
        private static Listener listener;

        /// <summary>Tasks queued on a MainLoop's thread that have not completed yet.</summary>
        public static int InFlight
        {
            get { return running.Count; }
        }

        /// <summary>Starts listening; safe to call more than once.</summary>
        public static void Start()
        {
            if (listener == null)
            {
                listener = new Listener();
            }
        }

        private sealed class Listener : EventListener
        {
            // TplEventSource's keywords: Tasks (scheduled, started) and TaskStops (completed).
            private const EventKeywords TaskEvents = (EventKeywords)0x42;

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource")
                {
                    EnableEvents(source, EventLevel.Informational, TaskEvents);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                // Events are written on the thread that queues or ends the task.
                if (e.EventName == "TaskScheduled" && SynchronizationContext.Current is MainLoop)
                {
                    running[TaskId(e)] = true;
                }
                else if (e.EventName == "TaskCompleted")
                {
                    running.TryRemove(TaskId(e), out _);
                }
            }

            private static int TaskId(EventWrittenEventArgs e)
            {
                return (int)e.Payload[e.PayloadNames.IndexOf("TaskID")];
            }
        }
    }
}
