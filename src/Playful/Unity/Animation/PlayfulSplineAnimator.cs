using System;
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.Unity.Animation
{
    /// <summary>
    /// Moves its object along a Spline at Speed units per second until it reaches EndParam, facing
    /// along the spline (against it when GoBackwards). Shared triggers StartTrigger and StopTrigger
    /// start and stop the movement.
    /// </summary>
    public class PlayfulSplineAnimator : MonoBehaviour
    {
        public Spline FollowSpline;
        public float Speed = 1f;
        public bool GoBackwards;
        public bool LoopSpline;
        [Range(0f, 1f)] public float StartParam = 0f;
        [Range(0f, 1f)] public float EndParam = 1f;
        public string StartTrigger;
        public string StopTrigger;

        private float _param;
        private bool _following;
        private bool _restartFromStartParam;

        public bool ReachedEnd { get; private set; }

        private void Start()
        {
            GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedTrigger);
            this.FindLocalEvents(true).Events.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedTrigger);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<SharedClockworkTriggerEvent>(OnSharedTrigger);
            }
        }

        /// <summary>
        /// Names are read when the trigger arrives, so a caller may still change them after Start.
        /// </summary>
        private void OnSharedTrigger(SharedClockworkTriggerEvent e)
        {
            if (this == null || string.IsNullOrEmpty(e.SharedName))
            {
                return;
            }
            if (string.Equals(e.SharedName, StartTrigger, StringComparison.OrdinalIgnoreCase))
            {
                StartFollowingSpline(FollowSpline, LoopSpline);
            }
            else if (string.Equals(e.SharedName, StopTrigger, StringComparison.OrdinalIgnoreCase))
            {
                _following = false;
            }
        }

        /// <summary>
        /// Sets the spline to follow without starting.
        /// </summary>
        public void SetFollowSpline(Spline spline)
        {
            FollowSpline = spline;
        }

        /// <summary>
        /// The next start begins at StartParam instead of where the object stands.
        /// </summary>
        public void ResetTime()
        {
            _restartFromStartParam = true;
        }

        /// <summary>
        /// Starts moving along the spline from the point nearest the object (or from StartParam
        /// after ResetTime); a null spline stops the movement.
        /// </summary>
        public void StartFollowingSpline(Spline spline, bool loopSpline)
        {
            FollowSpline = spline;
            LoopSpline = loopSpline;
            ReachedEnd = false;
            _following = spline != null;
            if (!_following)
            {
                return;
            }
            _param = _restartFromStartParam ? StartParam : spline.GetClosestPointParam(transform.position);
            _restartFromStartParam = false;
            Place();
        }

        private void Update()
        {
            if (!_following || FollowSpline == null)
            {
                return;
            }
            float length = FollowSpline.Length;
            float step = length > 0f ? Speed * Time.deltaTime / length : 1f;
            float delta = EndParam - _param;
            if (Mathf.Abs(delta) <= step)
            {
                _param = EndParam;
                _following = false;
                ReachedEnd = true;
            }
            else
            {
                _param = Mathf.Repeat(_param + Mathf.Sign(delta) * step, 1f);
            }
            Place();
        }

        private void Place()
        {
            transform.position = FollowSpline.GetPositionOnSpline(_param);
            Quaternion orientation = FollowSpline.GetOrientationOnSpline(_param);
            transform.rotation = GoBackwards ? orientation * Quaternion.AngleAxis(180f, Vector3.up) : orientation;
        }
    }
}
