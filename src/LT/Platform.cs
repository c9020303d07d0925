using UnityEngine;

namespace LT
{
    /// <summary>
    /// Base of the level's moving platforms. Each physics step it runs Simulate with the step's
    /// time while the game is not paused, adding that time to SimTime, and calls OnPauseChange
    /// when the game pauses or resumes.
    /// </summary>
    public class Platform : TriggerOnPlayerCollision
    {
        /// <summary>
        /// Game time this platform has simulated; it stands still while the game is paused.
        /// </summary>
        protected float SimTime { get; private set; }

        protected bool Paused { get; private set; }

        /// <summary>
        /// Near enough to the camera for its effects to be worth playing.
        /// </summary>
        protected bool InVisualRange
        {
            get { return this.ShouldVisuallySimulate(); }
        }

        protected virtual void Start()
        {
        }

        protected virtual void FixedUpdate()
        {
            bool paused = TimeController.IsGamePaused();
            if (paused != Paused)
            {
                OnPauseChange(paused);
            }
            if (Paused)
            {
                return;
            }
            SimTime += Time.deltaTime;
            Simulate(Time.deltaTime);
        }

        protected virtual void OnPauseChange(bool state)
        {
            Paused = state;
        }

        protected virtual void Simulate(float deltaTime)
        {
        }

        /// <summary>
        /// Moves the platform through its kinematic rigidbody when it has one, so physics carries
        /// whatever stands on it, and through the transform otherwise.
        /// </summary>
        protected void SetPosition(Vector3 position)
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body != null && body.isKinematic)
            {
                body.MovePosition(position);
            }
            else
            {
                transform.position = position;
            }
        }

        protected void SetLocalPosition(Vector3 localPosition)
        {
            SetPosition(transform.parent != null ? transform.parent.TransformPoint(localPosition) : localPosition);
        }
    }
}
