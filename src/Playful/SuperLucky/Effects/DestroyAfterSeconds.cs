/*
 * Counts down a lifetime each frame. When it reaches zero, the object is either handed to a
 * pooling callback or destroyed.
 */
using UnityEngine;

namespace Playful.Superlucky.Effects {

    public class DestroyAfterSeconds : MonoBehaviour
    {

        public bool IsPooled { get; private set; }

        [SerializeField]
        private float _lifeTime = 1.0f;

        private float _timeLeftToLive;

        private System.Action<GameObject> _destroyCallback;

        void Awake()
        {
            // Awake copies the serialized lifetime into the countdown.
            ResetLifetime();
        }

        public void SetupPooling(System.Action<GameObject> callback)
        {
            // Once a callback is set, expiry calls it instead of Destroy. The countdown isn't
            // reset on expiry, so while the object stays active the callback runs again every
            // frame until ResetLifetime or SetLifetime is called.
            IsPooled = true;
            _destroyCallback = callback;
        }

        public void SetLifetime(float lifetime)
        {
            // Sets both the stored lifetime and the time left, so the new value takes effect now
            // and also applies to later resets.
            _lifeTime = _timeLeftToLive = lifetime;
        }

        public float GetLifetime()
        {
            return _lifeTime;
        }

        public void ResetLifetime()
        {
            _timeLeftToLive = _lifeTime;
        }

        void Update()
        {
            _timeLeftToLive -= Time.deltaTime;
            if (_timeLeftToLive <= 0.0f)
            {
                if(_destroyCallback != null)
                {
                    _destroyCallback(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
