/*
 * A disposable struct that starts a Stopwatch when constructed and stops it in Dispose. A
 * default-constructed value has no stopwatch, so its Dispose logs an error instead of stopping
 * anything.
 */
using System;
using System.Diagnostics;

namespace Playful.Unity.Debug
{
    public struct TimedSection : IDisposable
    {
        private readonly Stopwatch _stopwatch;
        private readonly string _displayName;

        public TimedSection(string displayName)
        {
            _displayName = displayName;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        public void Dispose()
        {
            if (_stopwatch != null)
            {
                _stopwatch.Stop();
            }
            else
            {
                DebugPlayful.LogError("Created TimedSection with default constructor, don't do that!");
            }
        }
    }
}
