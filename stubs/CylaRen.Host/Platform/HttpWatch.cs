// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: counts HTTP requests in flight (from HttpClient's diagnostic events), so that
// "let background work settle" can wait for the app's calls to its backend.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CylaRen.Host.Platform
{
    public static class HttpWatch
    {
        private static int inFlight;
        private static int started;

        /// <summary>Requests sent whose response (or failure) has not come back yet.</summary>
        public static int InFlight
        {
            get { return Math.Max(0, Volatile.Read(ref inFlight)); }
        }

        /// <summary>Starts listening; safe to call more than once.</summary>
        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
            {
                return;
            }

            DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        private sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new EventObserver(), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        private sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref inFlight);
                }
                else if (e.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
