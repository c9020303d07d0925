/*
 * Drives an audio RTPC from the distance between this object and a target, which falls back to the
 * player controller's object in Start when none is assigned. Start caches the distance range
 * (clamped to at least 0.01) and the RTPC span. Each Update measures the distance and, when it is
 * within _maxDistance, maps it linearly onto the RTPC range. It then sets that value either
 * globally (null target) or on this game object. In global mode, destroying the component sets the
 * RTPC back to its maximum.
 */
using Playful.Unity.Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class AudioRTPCFromDistance : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("RTPCName")]
    private string _RTPCName;
    [SerializeField]
    [FormerlySerializedAs("RTPCMin")]
    [Tooltip("The RTPC's minimum value in Wwise")]
    private float _RTPCMin;
    [SerializeField]
    [FormerlySerializedAs("RTPCMax")]
    [Tooltip("The RTPC's max value in Wwise")]
    private float _RTPCMax = 1;
    [SerializeField]
    [FormerlySerializedAs("maxDistance")]
    [Tooltip("The max distance you want to trigger on.  Minimum distance is 0.01.")]
    private float _maxDistance = 10f;
    [SerializeField]
    [FormerlySerializedAs("targetGameObject")]
    [Tooltip("Target transform.  If left empty, player's transform is used")]
    private GameObject _targetGameObject;
    [SerializeField]
    [FormerlySerializedAs("drawDistanceSphere")]
    [Tooltip("Draws the max distance as a sphere in the editor")]
    private bool _drawDistanceSphere;

    /// <summary>
    /// Divisor for the linear map; it is at least 0.01, so a zero or negative max distance cannot
    /// divide by zero.
    /// </summary>
    private float _distanceRange;
    private float _RTPCRange;
    [SerializeField]
    private bool _useGlobalRTPC;

    private void Start()
    {
        if (_targetGameObject == null)
        {
            _targetGameObject = Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.gameObject;
        }

        _distanceRange = Mathf.Max(_maxDistance, 0.01f);
        _RTPCRange = _RTPCMax - _RTPCMin;
    }

    private void OnDestroy()
    {
        if (_useGlobalRTPC)
        {
            // A global value outlives this object, so it is left at the max, the value produced at
            // the full max distance.
            PlayfulAudio.SetRTPC(_RTPCName, _RTPCMax);
        }
    }

    private void Update()
    {
        if (_targetGameObject != null)
        {
            float distance = Vector3.Distance(_targetGameObject.transform.position, transform.position);

            // Beyond the max distance no call is made, so the RTPC keeps whatever value it was
            // last given.
            if (distance <= _maxDistance)
            {
                PlayfulAudio.SetRTPC(_RTPCName, ScaleDistanceValueToRTPC(distance), _useGlobalRTPC ? null : gameObject);
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (_drawDistanceSphere)
        {
            Gizmos.color = new Color(0, 0, 1, 0.5f);
            Gizmos.DrawSphere(transform.position, _maxDistance);
        }
    }

    private float ScaleDistanceValueToRTPC(float valueToScale)
    {
        // With min 0, max 1 and max distance 10, a distance of 4 gives 4 * 1 / 10 + 0 = 0.4.
        // Distance 0 gives the min, and the max distance gives the max.
        return valueToScale * _RTPCRange / _distanceRange + _RTPCMin;
    }
}
