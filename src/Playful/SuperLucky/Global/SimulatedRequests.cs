/*
 * Represents a named pending choice among string options, with a hovered option index and a
 * callback that receives the chosen index.
 */
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Global
{
    public static class SimulatedRequests
    {
        public class PendingRequest
        {
            /// <summary>
            /// Records its creation time as scaled Time.time and starts as active.
            /// </summary>
            public PendingRequest(string eventName, string[] options, System.Action<int> onComplete)
            {
                IsActive = true;
                Name = eventName;
                CreationTime = UnityEngine.Time.time;
                Options = options;
                _onComplete = onComplete;
            }

            public string Name { get; private set; }
            public float CreationTime { get; private set; }
            public string[] Options { get; private set; }
            public int HoveredOption { get; set; }
            public bool IsActive { get; private set; }

            /// <summary>
            /// Only clears IsActive; the callback is not invoked.
            /// </summary>
            public void Cancel()
            {
                IsActive = false;
            }

            /// <summary>
            /// Passes the index to the callback without checking it against Options. Without a
            /// callback, it logs the name, creation time and options.
            /// </summary>
            public void SelectOption(int index)
            {
                if (_onComplete != null)
                {
                    _onComplete(index);
                }
                else
                {
                    DebugPlayful.LogErrorFormat("PendingEvent {0} @ {1} with options [{2}] has no OnComplete handler!", Name, CreationTime, string.Join(",", Options));
                }
            }

            private System.Action<int> _onComplete;
        }

        public static PendingRequest CreateRequest<T>(this string eventName, System.Action<T> callback, params T[] options)
        {
            return null;
        }
    }
}
