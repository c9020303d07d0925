/*
 * Holds inspector settings for a free-flying camera mode: a camera motor behaviour, offset
 * anchors, a prefab, movement, sprint and turn speeds, and static calls to switch the mode on and
 * off.
 */
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    public class NoclipCamera : MonoBehaviour
    {
        [SerializeField] private Behaviour _cameraMotorToDisable;
        [SerializeField] private Transform[] _offsetAnchors;
        [SerializeField] private GameObject _devPrefab;
        [SerializeField] private float _noclipSpeed = 10f;
        [SerializeField] private float _noclipSprintSpeed = 20f;
        [SerializeField] private float _lookTurnSpeed = 360f;

        public static void EnableNoclip()
        {
        }

        public static void DisableNoclip()
        {
        }
    }
}
