/*
 * Drives a juggled ball through visual states and launches it at a point. Each state change
 * enables only the object groups assigned to that state and swaps the Projectile on the root for
 * the one found for that state. LaunchAt turns on rigidbody physics and takes the ball out of its
 * circular motion. It switches to Launched, fires with the projectile's default flight time, and
 * turns colliders on again after 0.2 s.
 */
using System;
using System.Collections.Generic;
using Playful.Unity.ProjectileSystem;
using Playful;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.ProjectileSystem;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Behaviors
{
    [RequireComponent(typeof(Rigidbody))]
    public class JugglerBall : MonoBehaviour
    {
        /// <summary>
        /// An empty name skips the sound.
        /// </summary>
        [SerializeField] private string _launchSound;

        [SerializeField] private string _loopingFollowSound;

        private LoopingEffect _loopEffect;

        public enum State
        {
            Normal,
            Active,
            Launched,
            None
        }

        [Serializable]
        private class StateEnablers
        {
            public State State;
            public List<GameObject> EnableGameObjects;
        }

        [SerializeField] private List<StateEnablers> _stateToComponentEnablers = new List<StateEnablers>();

        /// <summary>
        /// Starts as None, so the first change to any other state is applied.
        /// </summary>
        private State _currentState = State.None;

        private void OnDestroy()
        {
            if (_loopEffect != null)
                _loopEffect.Stop(0.0f);
        }

        public void LaunchAt(Vector3 targetPosition)
        {
            if (!string.IsNullOrEmpty(_launchSound))
                Effect.PlayUnattached(_launchSound, transform.position, transform.rotation);

            if (!string.IsNullOrEmpty(_loopingFollowSound))
                _loopEffect = LoopingEffect.Play(_loopingFollowSound, transform);

            Rigidbody rb = GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;

            // Detach from circle motion
            ProjectileMoverCircular circularMover =
                HelperFunctions.FindComponent<ProjectileMoverCircular>(this.transform);
            if (circularMover != null)
            {
                circularMover.enabled = false;
                // The ball moves to the mover's world position, and the mover's local pose is then
                // reset.
                transform.position = circularMover.transform.position;
                circularMover.transform.localPosition = Vector3.zero;
                circularMover.transform.localRotation = Quaternion.identity;
            }

            // Disable some of the pretty things 
            ChangeStateTo(State.Launched);

            // Launch towards position
            Projectile projectile = HelperFunctions.FindComponent<Projectile>(this.transform);
            // The projectile's DefaultLaunchTimeToTarget is used as the flight time to the target.
            HelperFunctions.LaunchAndHitExactTime(this.transform, targetPosition, projectile.DefaultLaunchTimeToTarget);

            // make sure we launch away from other balls
            HelperFunctions.DelayAction(this, () =>
            {
                HelperFunctions.ToggleAllColliders(this.transform, true);
            }, 0.2f);
        }

        public void ChangeStateTo(State state)
        {
            if (_currentState == state)
                return;

            // Each listed object ends up active only if its entry's state matches. An object
            // listed under several entries takes the value from the last one.
            for (int i = 0; i < _stateToComponentEnablers.Count; i++)
            {
                for (int j = 0; j < _stateToComponentEnablers[i].EnableGameObjects.Count; j++)
                {
                    _stateToComponentEnablers[i].EnableGameObjects[j]
                        .SetActive(_stateToComponentEnablers[i].State == state);
                }
            }

            _currentState = state;

            // Get rid of the version we spawned with
            Projectile existingProjectile = GetComponent<Projectile>();
            // Destroyed immediately, so the search below cannot find this same component.
            if (existingProjectile != null)
                DestroyImmediate(existingProjectile);

            // Get the projectile configured for this state
            existingProjectile = HelperFunctions.FindComponent<Projectile>(gameObject);
            if (existingProjectile != null)
            {
                // Copy to root game object
                HelperFunctions.CopyComponent(existingProjectile, gameObject);
                existingProjectile.enabled = true;
            }
        }
    }
}
