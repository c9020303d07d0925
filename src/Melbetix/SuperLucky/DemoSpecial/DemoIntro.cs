/*
 * Runs a demo title sequence. DoIntro places the title card, locks player input until the progress
 * key is pressed, plays the card's exit animation, waits for cutscenes to finish and then hands
 * the camera back. A parallel coroutine makes Cinemachine cut instead of blend while the intro
 * camera takes over. The input lock is keyed by this component and is released in
 * TransitionAndDisableCamera.
 */
using Cinemachine;
using Playful.Unity.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.AmbientLife;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Sequences;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.DemoSpecial
{
    public class DemoIntro : MonoBehaviour
    {
        [SerializeField] private CinemachineVirtualCameraBase _introVirtualCamera;

        [SerializeField] private Animator _titleCardAnimator;

        [SerializeField] private string _logoAudioEvent = "Demo_Logo_Screen";
        private string _startDemoAudioEvent = "Demo_Start";

        [SerializeField] private Vector3 _titlePositionOffset;
        [SerializeField] private string _bloopOutAnimTrigger = "Action";

        [SerializeField] private PathBird _introBird;

        public IEnumerator DoIntro()
        {
            // prevent cinemachine from messing up the camera
            StartCoroutine(SetupCamera());
            // SetupCamera is started but not awaited, so it runs alongside the title setup.
            yield return StartCoroutine(SetupTitle());

            yield return new WaitUntil(() => { return GlobalInputManager.WasProgressKeyPressed; });

            yield return StartCoroutine(CleanupTitle());
        }

        private IEnumerator SetupCamera()
        {
            if (CameraManager.Instance != null)
            {
                CinemachineBrain brain = CameraManager.Instance.CinemachineBrain;
                CinemachineBlendDefinition previousBlend = brain.m_DefaultBlend;
                // A zero-length Cut makes the switch to the intro camera instant; the previous
                // blend is stored so it can be restored afterwards.
                brain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f);
                // One frame lets the brain start its camera change before IsBlending is read.
                yield return null;
                yield return new WaitWhile(() => { return brain.IsBlending; });
                brain.m_DefaultBlend = previousBlend;
            }
        }

        private IEnumerator SetupTitle()
        {
            PlayfulAudio.PostEventAttached(_logoAudioEvent, transform, out _);

            // wait for player
            yield return new WaitUntil(() => { return PlayerController.Instance != null; });
            PlayerController.Instance.AddInputLock(this);

            // wait for automatic placement
            if (GameConfiguration.Instance.DemoUseAutomaticPosition == false)
                yield break;

            yield return new WaitUntil(() => { return PlayerSpawnPoint.Instance != null; });

            if (_introBird != null)
            {
                _introBird.StunDuration = 0f;
                _introBird.Stun();
            }

            transform.forward = PlayerSpawnPoint.Instance.transform.forward;
            transform.position = PlayerSpawnPoint.Instance.transform.position;
            // The offset is applied in local space after the title turns to the spawn point's
            // forward, so (0, 0, 5) puts the title 5 units in front of the spawn point.
            transform.Translate(_titlePositionOffset, Space.Self);


            if (_introBird != null)
            {
                _introBird.transform.eulerAngles = new Vector3(90, 0, 0);
            }
        }

        private IEnumerator CleanupTitle()
        {
            _titleCardAnimator.SetTrigger(_bloopOutAnimTrigger);

            // Waiting until the end of the frame lets the animator act on the trigger before its
            // layer-0 state is read; the loop then holds until that state is at least 99% through.
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => _titleCardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.99f);

            CutsceneSequence.DemoWrapperFinished = true;

            yield return null; // wait for cutscenes to be tracked
            yield return new WaitWhile(() => CutsceneSequence.HasActiveCutscene);

            yield return StartCoroutine(TransitionAndDisableCamera());
        }

        private IEnumerator TransitionAndDisableCamera()
        {
            // Dropping the priority to the lowest possible value lets any other live virtual
            // camera take over.
            _introVirtualCamera.Priority = int.MinValue;
            PlayerController.Instance.RemoveInputLock(this);

            yield return new WaitUntil(() => { return CameraManager.Instance != null; });

            // When Cinemachine drives the camera, wait one frame for the blend to begin and then
            // until it ends, so that deactivating the intro camera does not cut the blend short.
            if (CameraManager.Instance.IsCinemachineActive)
            {
                yield return null;
                yield return new WaitWhile(() => { return CameraManager.Instance.CinemachineBrain.IsBlending; });
            }

            _introVirtualCamera.gameObject.SetActive(false);
        }
    }
}
