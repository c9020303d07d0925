/*
 * Destroys its GameObject in Awake depending on which hardware the game runs on. It compares
 * Application.platform against a configured platform with IsPlatformEqual, and can invert the
 * result.
 */
namespace Playful.SuperLucky.Startup
{
    using UnityEngine;

    public class DestroyOnHardwarePlatform : MonoBehaviour
    {
        /// <summary>
        /// When set, destruction happens on every platform that does not match, instead of on the
        /// matching one.
        /// </summary>
        [Tooltip("Destroy if NOT on the specified hardware")]
        [SerializeField]
        private bool _destroyIfNotEqualRuntime = false;
        /// <summary>
        /// When false, both Switch and PS4 are folded into XboxOne before comparing, not only
        /// Switch.
        /// </summary>
        [SerializeField]
        [Tooltip("By default switch is treated as equal to xbox")]
        private bool _switchDifferentFromXbox = false;

        [Header("Runtime Platform")]
        [Tooltip("Destroy if on the specified hardware")]
        [SerializeField]
        private bool _useRuntimePlatform = true;
        [SerializeField]
        private RuntimePlatform _hardwarePlatform = RuntimePlatform.XboxOne;


        [Header("#if")]
        [SerializeField]
        private bool _useIfDefine = false;
        [SerializeField]
        private DestroyDefine _definedMode = DestroyDefine.UNITY_XBOXONE;
        [SerializeField]
        private bool _destroyIfNotEqualDefine = false;

        private enum DestroyDefine
        {
            UNITY_XBOXONE,
            UNITY_EDITOR
        }

        /// <summary>
        /// Folds Switch and PS4 into XboxOne on both sides when the flag is set. With folding,
        /// Switch, PS4 and XboxOne all compare equal to each other. Without it, only identical
        /// platforms match.
        /// </summary>
        public static bool IsPlatformEqual(RuntimePlatform platform1, RuntimePlatform platform2, bool switchAndPS4AsXbox = true)
        {
            if (switchAndPS4AsXbox && (platform1 == RuntimePlatform.Switch || platform1 == RuntimePlatform.PS4))
            {
                platform1 = RuntimePlatform.XboxOne;
            }

            if (switchAndPS4AsXbox && (platform2 == RuntimePlatform.Switch || platform2 == RuntimePlatform.PS4))
            {
                platform2 = RuntimePlatform.XboxOne;
            }

            return platform1 == platform2;
        }
        private void Awake()
        {
            if (_useRuntimePlatform)
            {
                bool isPlatformEqual = IsPlatformEqual(Application.platform, _hardwarePlatform, !_switchDifferentFromXbox);
                // Destroy when the result is equal unless inverted, or when it is unequal and
                // inverted. Example: target XboxOne, running on PS4, default flags: equal, so the
                // object is destroyed.
                if (isPlatformEqual && !_destroyIfNotEqualRuntime || !isPlatformEqual && _destroyIfNotEqualRuntime)
                {
                    DestroyImmediate(this.gameObject);
                }
            }

            if (_useIfDefine)
            {
                switch (_definedMode)
                {
                    case DestroyDefine.UNITY_XBOXONE:
                        break;
                    case DestroyDefine.UNITY_EDITOR:
                        break;
                }
            }
        }

        private void OnDisable()
        {
            
        }

        private void OnDestroy()
        {

        }
    }
}
