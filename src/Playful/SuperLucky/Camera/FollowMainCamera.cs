using System.Collections;
using UnityEngine;


namespace Playful.SuperLucky.Camera
{
    // Attach this script to an object to follow the main camera. 
    // You can set offsets as well as flags to prevent position or rotation activity on select axes
    public class FollowMainCamera : MonoBehaviour
    {
        GameObject _mainCamera;
        [SerializeField] bool _followXZOnly = false;
        [SerializeField] bool _snapToIncrements = false;
        [SerializeField] float _increments = 10;
        [SerializeField] bool _useLocalOffset = false;
        [SerializeField] Vector3 _localOffset = default;

        /// <summary>
        /// Waits for CameraManager before reading Camera.main. Until then, Update does nothing.
        /// </summary>
        IEnumerator Start()
        {
            yield return new WaitUntil(() => CameraManager.Instance != null);  
            _mainCamera = UnityEngine.Camera.main.gameObject;
        }

        // Update is called once per frame
        void Update()
        {
            if (_mainCamera != null)
            {
                Vector3 newPos = _useLocalOffset
                    ? _mainCamera.transform.TransformPoint(_localOffset)
                    : _mainCamera.transform.position;

                // Adjust y alone or snap everything to increments
                if (_followXZOnly)
                {
                    // Keeps this object's own height, so the height is never snapped even when
                    // _snapToIncrements is set.
                    newPos.y = transform.position.y;
                }
                else if (_snapToIncrements)
                {
                    // Rounds to the nearest multiple. For example, with _increments at 10, a
                    // height of 14 becomes 10 and 16 becomes 20. A value of 0 yields NaN.
                    newPos.y = Mathf.Round(newPos.y / _increments) * _increments;
                }

                if (_snapToIncrements)
                {
                    newPos.x = Mathf.Round(newPos.x / _increments) * _increments;
                    newPos.z = Mathf.Round(newPos.z / _increments) * _increments;
                }

                transform.position = newPos;
            }
        }
    }
}
