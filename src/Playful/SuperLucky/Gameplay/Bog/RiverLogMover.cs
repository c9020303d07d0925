using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Bog
{
    /// <summary>
    /// A log floating down the river: it drifts along its forward at the speed its spawner gives
    /// it and is destroyed when its life runs out. Spikes, when given, show only on spiked logs.
    /// </summary>
    public class RiverLogMover : MonoBehaviour
    {
        public GameObject Spikes;

        private float _speed;
        private float _lifeRemaining;
        private Rigidbody _body;

        public void SetupLog(float speed, float life, bool useSpikes)
        {
            _speed = speed;
            _lifeRemaining = life;
            if (Spikes != null)
            {
                Spikes.SetActive(useSpikes);
            }
        }

        private void Awake()
        {
            _body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            Vector3 next = transform.position + transform.forward * _speed * Time.deltaTime;
            // Moving the body lets physics carry whatever stands on the log.
            if (_body != null && _body.isKinematic)
            {
                _body.MovePosition(next);
            }
            else
            {
                transform.position = next;
            }
            _lifeRemaining -= Time.deltaTime;
            if (_lifeRemaining <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
