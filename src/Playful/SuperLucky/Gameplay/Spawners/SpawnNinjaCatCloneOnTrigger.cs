/*
 * Each time the shared trigger named by _triggerToListenFor fires, a Ninja Cat clone is
 * instantiated at this object's position and rotation. The clone receives the origin, spline and
 * line renderer through Init and is optionally made invulnerable. Every trigger creates a new
 * clone, and earlier clones are neither tracked nor removed.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Npc.Controllers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class SpawnNinjaCatCloneOnTrigger : MonoBehaviour
    {
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] private string _triggerToListenFor;
        [SerializeField] private NpcNinjaCatCloneController _clonePrefab;
        [SerializeField] private Spline _slineToFollow;
        [SerializeField, Tooltip("The location at which the Ninja Cat will always rotate to face and if a line render is specified the point at which it will render to.")]
        private Transform _originTransform;
        [SerializeField] private LineRenderer3D _lineRenderer;
        [SerializeField, Tooltip("If true the Ninja Cat will spawn with a shield around it that damages the player.")]
        private bool _invulnerableOnSpawn;
        
        private void Start()
        {
            SharedTrigger.Listen(this, OnTrigger, _triggerToListenFor);
        }

        private void OnTrigger()
        {
            // With no prefab assigned, triggers are ignored.
            if (_clonePrefab == null)
            {
                return;
            }
            
            NpcNinjaCatCloneController clone = Instantiate(_clonePrefab, transform.position, transform.rotation);
            clone.Init(_originTransform, _slineToFollow, _lineRenderer);

            if (_invulnerableOnSpawn)
            {
                // This is called after Init, so it applies to a clone that is already initialized.
                clone.MakeInvulnerable();
            }
        }
    }
}
