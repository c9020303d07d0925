/*
 * Runs the boot loading screen. Start, as a coroutine, turns on CPU loading boost and fades the
 * overlay from the fade-in color to transparent. It then loads the heavy-lifting scene additively,
 * holding activation until progress reaches 0.9, then letting it finish and making it the active
 * scene. Update independently spins an optional image at a fixed rate that ignores time scale.
 */
using System.Collections;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
    public class UIBootStrapperLoadingScreen : MonoBehaviour
    {
        public const string kBootStrapperHeavyLiftingSceneName = "BootstrapperHeavyLifting";
        
        private const string _kDemoWrapperSceneName = "DemoWrapper";

        [SerializeField] private Image _overlayImage;
        [SerializeField] private Image _spinningImage;
        private Vector3 _updateImageRotationEular;

        [SerializeField] private float _fadeInSpeed = 1f;
        [SerializeField] private Color _fadeInColor = Color.black;
        [SerializeField] private Color _fadeOutColor = Color.white;
        [SerializeField] private Color _postFadeOutColor = Color.black;

        [SerializeField] private float _imageRotationDegreesPerSecond = 15f;
        [SerializeField] private float _imageRotationMaxDegrees = 45f;

        private IEnumerator Start()
        {
            GameConfiguration.EnableCpuLoadingBoostMode(true);

            Color c = _fadeInColor;
            _overlayImage.color = c;
            // Alpha drops by fadeInSpeed per second, so at speed 1 and a starting alpha of 1 the
            // fade takes about one second. Alpha is then pinned to exactly 0.
            while (c.a > Mathf.Epsilon)
            {
                c.a = Mathf.MoveTowards(c.a, 0f, Time.deltaTime * _fadeInSpeed);
                _overlayImage.color = c;
                yield return null;
            }
            c.a = 0f;
            _overlayImage.color = c;
            yield return null;

            var op = SceneManager.LoadSceneAsync(kBootStrapperHeavyLiftingSceneName, LoadSceneMode.Additive);
            // While activation is held back, Unity stops load progress at 0.9, so the next loop
            // waits for 0.9 rather than 1.
            op.allowSceneActivation = false;
            
            while (op.progress < 0.9f)
            {
                yield return null;
            }
            
            op.allowSceneActivation = true;
            
            // isDone only becomes true once activation has completed.
            while (!op.isDone)
            {
                yield return null;
            }
            
            var sceneToActivate = SceneManager.GetSceneByName(kBootStrapperHeavyLiftingSceneName);
            // Making it the active scene means newly created objects go into it.
            SceneManager.SetActiveScene(sceneToActivate);

            yield return null;
        }

        void Update()
        {
            UpdateImageRotation();
        }

        private void UpdateImageRotation()
        {
            if (_spinningImage == null)
            {
                return;
            }

            // Rotates about negative Z, which turns the image clockwise on screen. Unscaled time
            // keeps it spinning even at time scale 0. At 15 degrees per second a full turn takes
            // 24 seconds.
            var eularToAdd = -Vector3.forward * _imageRotationDegreesPerSecond * Time.unscaledDeltaTime;
            _updateImageRotationEular += eularToAdd;
            var newRot = Quaternion.Euler(_updateImageRotationEular);
            _spinningImage.rectTransform.rotation = newRot;
        }
    }
}
