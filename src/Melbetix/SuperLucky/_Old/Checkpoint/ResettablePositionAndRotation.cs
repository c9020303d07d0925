using UnityEngine;

namespace Playful.SuperLucky._Old.Checkpoint
{
    /// <summary>
    /// Puts a Resettable object back at the position and rotation stored for it with the
    /// CheckpointManager when the checkpoint is restored.
    /// </summary>
    [RequireComponent(typeof(Resettable))]
    public class ResettablePositionAndRotation : MonoBehaviour
    {
        public class PositionInfo
        {
            public Vector3 Position;
            public Quaternion Rotation;
        }

        private void Start()
        {
            PositionInfo info;
            if (CheckpointManager.TryGetResetInfo(this, out info) && info != null)
            {
                transform.SetPositionAndRotation(info.Position, info.Rotation);
            }
        }
    }
}
