// Stand-in for the telemetry service endpoint: posted events stay on this machine, kept in memory in the order received.
using System.Collections.Generic;

namespace Telemetry
{
    public static class TelemetryEndpoint
    {
        private static readonly List<string> _received = new List<string>();

        /// <summary>The JSON bodies posted so far, oldest first.</summary>
        public static IReadOnlyList<string> Received
        {
            get { lock (_received) { return _received.ToArray(); } }
        }

        public static void Post(string json)
        {
            lock (_received)
            {
                _received.Add(json);
            }
        }
    }
}
