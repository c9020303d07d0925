using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The player as a level holds it, for the parts' tests: body, controller with its default motor, tail swipe
    /// and visual rig, put on the caller's (inactive) scene object, on the Player layer.
    /// </summary>
    public static class LevelPlayer
    {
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
            Fields.Set(go.AddComponent<PlayerDefaultMotor>(), "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Default });
            go.AddComponent<PlayerAttackController>();
            return player;
        }
    }
}
