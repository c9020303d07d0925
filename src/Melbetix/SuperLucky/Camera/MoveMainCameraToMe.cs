/*
 * Snaps the scene's CameraMotor to this object's position behind a fade, then keeps it there. The
 * Start coroutine hides the screen, waits until CameraMotor.Instance exists plus one more frame,
 * places the motor, sets _active and lifts the fade; after that, LateUpdate repeats the placement
 * every frame.
 */
using Playful.SuperLucky.Global;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    public class MoveMainCameraToMe : MonoBehaviour
    {
        private bool _active;

        [SerializeField] private bool _fadeCameraIn = true;

        private IEnumerator Start()
        {
            yield return GlobalFadeController.RequestFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);

            // wait for Smart camera motor
            while (CameraMotor.Instance == null)
            {
                yield return null;
            }

            // wait an additional frame for CameraMotor OnEnable setup
            yield return null;

            // Set only after the waits, so LateUpdate never reads CameraMotor.Instance before it
            // exists.
            _active = true;
            CameraMotor.Instance.transform.position = transform.position;

            yield return GlobalFadeController.ReleaseFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);
        }

        private void LateUpdate()
        {
            if (_active)
            {
                CameraMotor.Instance.transform.position = transform.position;
            }
        }
    }
}
