/*
 * Plays a scale pop on this transform. It follows a three-point spline from base×minimum to
 * base×overScale to base, or the reverse for scale-out, eased SineInOut and wrapped in a tween
 * chain. The base is this transform's local scale, captured the first time a scale runs or when
 * UpdateLocalScale is called. Scaling starts from Start or OnEnable according to the flags,
 * optionally after a delay. A running tween is cancelled before each new one and on disable. Each
 * scale also plays a named effect at EffectAnchor.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Playful.SuperLucky.Global;
using Playful.Unity.Utility;

namespace Playful.SuperLucky.Effects
{
    public class ScaleTo : MonoBehaviour
    {
        public enum ScaleType
        {
            ScaleIn,
            ScaleOut
        }

        /// <summary>
        /// Ignored when _scaleOnEnable is set; the enable path handles the first scale instead.
        /// </summary>
        [FormerlySerializedAs("_scaleInOnStart")]
        [SerializeField]
        private bool _scaleOnStart = true;

        public bool ScaleOnStart
        {
            get { return _scaleOnStart; }
            set { _scaleOnStart = value; }
        }

        /// <summary>
        /// Multiplier of the base scale at the small end; e.g. 0.01 with base (2,2,2) starts at
        /// (0.02,0.02,0.02).
        /// </summary>
        [FormerlySerializedAs("_initialScale")]
        [SerializeField]
        private float _minimumScale = 0.01f;

        public float MinimumScale
        {
            get { return _minimumScale; }
            set { _minimumScale = value; }
        }

        [SerializeField]
        private float _scaleDuration = 0.25f;

        public float ScaleDuration
        {
            get { return _scaleDuration; }
            set { _scaleDuration = value; }
        }

        /// <summary>
        /// Peak multiplier; with base (2,2,2) and 1.2 the scale passes through (2.4,2.4,2.4).
        /// </summary>
        [SerializeField]
        private float _overScale = 1.2f;

        public float OverScale
        {
            get { return _overScale; }
            set { _overScale = value; }
        }

        [SerializeField]
        private ScaleType _scaleType;

        /// <summary>
        /// Scales on every enable. OnEnable runs before Start, and Start skips when this is set, so
        /// the first activation scales once.
        /// </summary>
        [SerializeField]
        private bool _scaleOnEnable;

        [SerializeField]
        private float _delay;

        /// <summary>
        /// Defaults to this transform on the first DoScale.
        /// </summary>
        public Transform EffectAnchor;

        public string ScaleEffect;

        [SerializeField]
        private bool _useUnscaledTime;

        /// <summary>
        /// Captured once, so repeated scales return to the same rest size rather than compounding
        /// whatever size a tween left behind.
        /// </summary>
        private Vector3 _initialLocalScale;
        private bool _initialLocalScaleSet;

        private AbstractGoTween _tween = null;

        public bool IsPlayingTween
        {
            get
            {
                // True only while the chain from PlayTween is running.
                return _tween != null && _tween.state == GoTweenState.Running;
            }
        }

        //call prior to scaling if something else got in the way
        public void CancelTween()
        {
            if (_tween != null)
            {
                // Paused and removed from Go so it stops writing the scale; the transform keeps
                // whatever scale it had reached.
                _tween.pause();
                Go.removeTween(_tween);
                _tween = null;
            }
        }

        private void OnDisable()
        {
            // Cancelling on disable keeps a hidden object from being tweened and lets the next
            // enable start cleanly.
            CancelTween();
        }

        /// <summary>
        /// Call this after deliberately changing the rest scale, since the captured base is
        /// otherwise never refreshed.
        /// </summary>
        public void UpdateLocalScale()
        {
            _initialLocalScale = transform.localScale;
            _initialLocalScaleSet = true;
        }

        public static AbstractGoTween CreateTween(Transform target, Vector3 baseScale, float initialScale, float overScale, float duration, bool forward = true, bool unscaledTime = false)
        {
            GoTweenConfig goTweenConfig = new GoTweenConfig();
            if (unscaledTime)
            {
                goTweenConfig.propertyUpdateType = GoUpdateType.TimeScaleIndependentUpdate;
            }
            Vector3[] path;
            // Forward goes small→over→base; reverse goes base→over→small, so scale-out still
            // bulges before shrinking.
            if (forward)
            {
                path = new Vector3[]
                {
                baseScale * initialScale,
                baseScale * overScale,
                baseScale
                };
            }
            else
            {
                path = new Vector3[]
                {
                baseScale,
                baseScale * overScale,
                baseScale * initialScale
                };
            }

            goTweenConfig.scalePath(new GoSpline(path));
            goTweenConfig.setEaseType(GoEaseType.SineInOut);

            return new GoTween(target, duration, goTweenConfig);
        }

        public static AbstractGoTween PlayTween(Transform target, Vector3 baseScale, float initialScale, float overScale, float duration, bool scaleIn = true, bool unscaledTime = false, bool autoRemoveOnComplete = false)
        {
            AbstractGoTween tween = ScaleTo.CreateTween(target, baseScale, initialScale, overScale, duration, scaleIn, unscaledTime);
            // Scale-in snaps to the small end at once, before the chain's first update.
            if (scaleIn)
            {
                target.localScale = baseScale * initialScale;
            }
            GoTweenCollectionConfig goTweenCollectionConfig = new GoTweenCollectionConfig();
            if (unscaledTime)
            {
                goTweenCollectionConfig.propertyUpdateType = GoUpdateType.TimeScaleIndependentUpdate;
            }
            GoTweenChain goTweenChain = new GoTweenChain(goTweenCollectionConfig);
            goTweenChain.autoRemoveOnComplete = autoRemoveOnComplete;
            goTweenChain.append(tween);
            goTweenChain.play();
            return goTweenChain;
        }

        public void DoScale(bool scaleIn = true, bool immediate = false)
        {
            CancelTween();

            if (!_initialLocalScaleSet)
            {
                UpdateLocalScale();
            }
            // Immediate plays the same path over 0.000001 seconds instead of _scaleDuration.
            _tween = PlayTween(transform, _initialLocalScale, _minimumScale, _overScale, immediate ? 0.000001f : _scaleDuration, scaleIn, _useUnscaledTime);

            if (EffectAnchor == null)
            {
                EffectAnchor = transform;
            }
            EffectUtil.PlayEffect(EffectAnchor, ScaleEffect);
        }

        public void DoScale(float baseScale, float overScale, bool scaleIn = true)
        {
            CancelTween();

            if (!_initialLocalScaleSet)
            {
                UpdateLocalScale();
            }
            if (_tween != null)
            {
                _tween.pause();
                Go.removeTween(_tween);
            }

            // baseScale multiplies the captured scale; e.g. captured (1,1,1), baseScale 2,
            // overScale 1.5 runs (0.02…) → (3,3,3) → (2,2,2).
            _tween = PlayTween(transform, _initialLocalScale * baseScale, _minimumScale, overScale, _scaleDuration, scaleIn, _useUnscaledTime);

            if (EffectAnchor == null)
            {
                EffectAnchor = transform;
            }
            EffectUtil.PlayEffect(EffectAnchor, ScaleEffect);
        }

        private void Start()
        {
            if (_scaleOnStart && !_scaleOnEnable)
            {
                TryDoScale();
            }
        }

        private void OnEnable()
        {
            if (_scaleOnEnable)
            {
                TryDoScale();
            }
        }

        private void TryDoScale()
        {
            // A zero or negative duration disables automatic scaling altogether.
            if (_scaleDuration <= 0f)
            {
                return;
            }
            if (_delay > 0f)
            {
                // The lambda reads _scaleType when the delay fires, not when it is scheduled.
                this.DelayAction(delegate
                {
                    this.DoScale(_scaleType == ScaleType.ScaleIn, false);
                }, _delay);
                return;
            }

            DoScale(_scaleType == ScaleType.ScaleIn, false);
        }
    }
}
