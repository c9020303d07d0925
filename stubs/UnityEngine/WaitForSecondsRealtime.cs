// Stand-in for UnityEngine.WaitForSecondsRealtime: waits for unscaled time.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _waitUntil = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_waitUntil < 0f) _waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _waitUntil) return true;
                _waitUntil = -1f;
                return false;
            }
        }
    }
}
