using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utility;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The player as a level holds it, for the tests: body, controller with its default motor, tail swipe
    /// and visual rig, put on the caller's (inactive) scene object, on the Player layer.
    /// </summary>
    public static class LevelPlayer
    {
        /// <summary>A curve asset that keeps the full value, as the walk motor's speed reductions are set.</summary>
        public static AnimationCurveAsset Curve()
        {
            var curve = ScriptableObject.CreateInstance<AnimationCurveAsset>();
            curve.AnimCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            return curve;
        }

        public static PlayerController Build(GameObject go)
        {
            go.tag = "Player";
            go.layer = LayerMask.NameToLayer("Player");
            var visual = go.AddComponent<PlayerVisualController>();
            var rig = new GameObject("Rig");
            rig.transform.SetParent(go.transform, false);
            rig.AddComponent<Animator>();
            visual.VisualAnchor = rig;
            var player = go.AddComponent<PlayerController>();
            player.Collider = go.AddComponent<CharacterController>();
            player.BodyCollider = go.AddComponent<CapsuleCollider>();
            player.Pusher = go.AddComponent<Rigidbody>();
            player.Pusher.isKinematic = true;
            var walk = go.AddComponent<PlayerDefaultMotor>();
            Fields.Set(walk, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Default });
            Fields.Set(walk, "_inputVolatilityIntoSpeedReduction", Curve());
            Fields.Set(walk, "_inputMagnitudeIntoTargetSpeedReduction", Curve());
            go.AddComponent<PlayerAttackController>();
            return player;
        }
    }
}
