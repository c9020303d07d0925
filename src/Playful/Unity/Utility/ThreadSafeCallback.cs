using UnityEngine;
using System;
using Playful.Unity.Debug;
using System.Diagnostics;
using UnityEngine.Profiling;
using Playful.Core.Queue;

namespace Playful.Unity.Utility
{
    /// <summary>
    /// Utility to dispatch callbacks on the main thread originating from
    /// non-main threads.  Call "Create" early in your code to
    /// initialize.
    /// </summary>
    public class ThreadSafeCallback : MonoBehaviour
    {
        static private ThreadSafeCallback  _instance;

        private ConcurrentQueue<Action>    _threadSafeQueue;

        private CustomSampler              _callbackSampler;

        public ThreadSafeCallback()
        {

        }

        /// <summary>
        /// Must be called at some point during application callbacks to
        /// support receiving callbacks on the main-thread.
        /// </summary>
        public static void Create()
        {
            // Repeated calls are harmless, and the single queue object survives scene loads.
            if (_instance == null)
            {
                _instance = new GameObject( "_ThreadCallbackQueue" ).AddComponent<ThreadSafeCallback>();
                DontDestroyOnLoad( _instance.gameObject );
            }
        }

        // Use this for initialization
        void Awake()
        {
            // The queue only exists after Awake, so callbacks posted earlier are dropped.
            _callbackSampler = CustomSampler.Create( "Callback.Process" );
            _threadSafeQueue = new ConcurrentQueue< Action >();
        }

        /// <summary>
        /// Call back to run on the main thread.
        /// </summary>
        /// <param name="a"></param>
        public static void RunOnMainThread( Action a )
        {
            if ( _instance == null )
            {
                // Callbacks posted before Create are dropped, not held for later.
                return;
            }
            
            if ( _instance._threadSafeQueue == null )
            {
                return;
            }

            _instance._threadSafeQueue.Enqueue( a );
        }

        // Update is called once per frame
        void Update()
        {
            // Drains the whole queue, so callbacks queued during the drain, including by other
            // callbacks, also run this frame.
            while ( _threadSafeQueue.Count > 0 )
            {
                Action a = _threadSafeQueue.Dequeue();
                if ( a != null )
                {
                    // Failures are logged so one callback's exception does not stop the rest of
                    // the queue.
                    try
                    {
                        a.Invoke();
                    } catch ( Exception ex )
                    {
                        DebugPlayful.LogErrorFormat( ex );
                    }
                }
            }
        }
    }
}
