/*
 * A singleton progress bar whose fill is the X scale of a RectTransform, animated by a coroutine
 * in steps of about 1/60 s. A target above 1 counts as several full bars: the bar fills to 1,
 * reports false through the callback, resets to 0 and continues, then reports true at the final
 * fraction. Update can turn the bar toward the camera every frame.
 */
using Playful.SuperLucky.Camera;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
    public class UiProgressBar : MonoBehaviour
    {
        public GameObject Visuals;

        [SerializeField] private RectTransform _fillBarTransform;
        [SerializeField] private TMPro.TextMeshPro _text;
        [SerializeField] private float _waitOnFull = 0.5f;
        [SerializeField] private bool _billboardToCamera = true;


        public static UiProgressBar Instance { get; private set; }

        /// <summary>
        /// This is a 0 to 1 fraction stored as the fill's X scale, not a value out of 100.
        /// </summary>
        public float Percentage
        {
            get { return _fillBarTransform.localScale.x; }
            set { _fillBarTransform.localScale = new Vector3(value, 1f, 1f); }
        }

        public string Text { get { return _text.text; } set { _text.text = value; } }

        /// <summary>
        /// Each call starts an independent coroutine; earlier calls are neither stopped nor queued.
        /// </summary>
        public void AnimateToPercentage(float percentage, float animationTime = 0f, Action<bool> statusCallback = null)
        {
            StartCoroutine(DoSequence(percentage, animationTime, statusCallback));
        }

        private IEnumerator DoSequence(float desiredPercentage, float animationTime, Action<bool> statusCallback)
        {
            // Total progress change to make
            float totalPercentageChange = Mathf.Abs(desiredPercentage - Percentage);

            // Already at desired percentage
            if (totalPercentageChange == 0f)
            {
                if (statusCallback != null)
                {
                    statusCallback(true);
                }

                yield break;
            }

            // Since each loop iteration increases progress by 1, we should be done 
            // if progress is less than 100%. Otherwise iterate more if we set a very high Coins Required
            float percentFilledPerSecond = 1f;
            // Speed is the total change divided by the time, or 1 per second when no time is
            // given. For a target of 2.5 from 0 over 5 s, that gives 0.5 per second across all the
            // bars.
            if (animationTime > 0f)
                percentFilledPerSecond = totalPercentageChange / animationTime;

            int iterationCount = 1;
            // A target of 2.5 gives iterationCount 3 and a final target of 0.5: fill, reset, fill,
            // reset, then fill to 0.5. A target of 2.0 gives 3 iterations with a final target of
            // 0, ending on an empty bar.
            if (desiredPercentage > 1f)
            {
                iterationCount += (int)desiredPercentage;
                desiredPercentage -= iterationCount - 1;
            }

            for (int i = 0; i < iterationCount; i++)
            {
                bool lastIteration = (i == iterationCount-1);
                float currentDesiredPercentage = lastIteration ? desiredPercentage : 1f;
                while (Percentage != currentDesiredPercentage)
                {
                    // Lerp up to 100%
                    float delta = currentDesiredPercentage - Percentage;
                    // Each step moves at most speed / 60; at 0.5 per second that is about 0.0083
                    // per step.
                    float maxDelta = percentFilledPerSecond * 0.01666667f;

                    if (Mathf.Abs(delta) > maxDelta)
                    {
                        delta = Mathf.Sign(delta) * maxDelta;
                        Percentage += delta;
                    }
                    else
                    {
                        // Snapping to the target prevents overshoot and makes the exact float
                        // comparison succeed.
                        Percentage = currentDesiredPercentage;
                        break;
                    }

                    yield return new WaitForSeconds(0.01666667f);
                }

                // After each full bar, the callback gets false and the bar restarts from empty.
                if (!lastIteration)
                {
                    if (statusCallback != null)
                    {
                        statusCallback(false);
                    }
                    Percentage = 0f;
                }
            }

            if (statusCallback != null)
            {
                statusCallback(true);
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            if (_billboardToCamera)
            {
                // CameraManager.Instance must exist while billboarding is enabled; LookAt aims the
                // bar's forward axis at the camera with world up.
                transform.LookAt(CameraManager.Instance.transform.position, Vector3.up);
            }
        }
    }
}
