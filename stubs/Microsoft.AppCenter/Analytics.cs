// Stand-in for Microsoft.AppCenter.Analytics (not served here): tracked events are kept in a list,
// not sent.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public class TrackedEvent
    {
        public TrackedEvent(string name, IDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; }

        public IDictionary<string, string> Properties { get; }
    }

    public static class Analytics
    {
        private static readonly List<TrackedEvent> Tracked = new List<TrackedEvent>();

        /// <summary>Every event tracked so far, oldest first.</summary>
        public static IList<TrackedEvent> Events
        {
            get
            {
                lock (Tracked)
                {
                    return Tracked.ToArray();
                }
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            // Properties are kept whole here, while App Center itself drops or truncates
            // properties past its count and length limits.
            var copy = properties == null ? null : new Dictionary<string, string>(properties);
            lock (Tracked)
            {
                Tracked.Add(new TrackedEvent(name, copy));
            }
        }
    }
}
