using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms
{
    /// <summary>
    /// Moves its object in a straight line along Direction at Speed units a second.
    /// </summary>
    public class MoveAlongLine : MonoBehaviour
    {
        public Vector3 Direction = Vector3.forward;
        public float Speed = 5f;

        private void Update()
        {
            transform.position += Direction.normalized * Speed * Time.deltaTime;
        }
    }
}
