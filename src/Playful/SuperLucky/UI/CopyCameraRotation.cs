/*
 * Each frame, aligns this object with the camera motor's forward direction, reversed when
 * _flipRotation is set, keeping world up; does nothing without a camera motor.
 */
using UnityEngine;

using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Ui
{
    public class CopyCameraRotation : MonoBehaviour
    {
        [SerializeField]
        bool _flipRotation = false;

        void Update()
        {
            if(CameraMotor.Instance != null)
            {
                this.transform.rotation = Quaternion.LookRotation((CameraMotor.Instance.transform.forward) * (_flipRotation ? -1 : 1), Vector3.up);
            }
        }
    }
}
