/*
 * Flips a burrow tile whenever a BurrowInteractionEvent arrives. The flip animation plays, and its
 * DoneFlipping keyframe calls FlipComplete, which finishes the effect by enabling a spawned
 * prefab's colliders or by raising the tile, then sends the optional shared trigger. In spawn mode
 * the prefab appears under the anchor with its colliders off and scales in from zero, so it cannot
 * be touched before the flip finishes. _flipState toggles on every flip, and _flipOnce stops
 * further flips after the first.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    [RequireComponent(typeof(Animator), typeof(AnimationEffects))]
    public class BurrowTileFlip : BurrowInteractable
    {
        [Header("Flip Tile Behavior")] [Header("Spawn or Move?")] [SerializeField]
        private FlipAction _flipAction;

        [SerializeField] 
        private bool _flipOnce;
        
        private AnimationEffects _animationEffects;

        [Header("Spawn Options")] [SerializeField]
        private GameObject _prefabtoSpawn;

        [SerializeField] private Transform _spawnAnchor;
        private List<Collider> _spawnedObjCols;
        private GameObject _spawnedObject;
        [SerializeField] private bool _wobbleAfterSpawn;

        [SerializeField] private BurrowTileWobble _wobble;

        [SerializeField]
        private float _spawnScaleInDuration = 0.8f;
        [Header("Move Options")]
        [SerializeField] private float _unitsToRaisePlatform;
        [SerializeField] private float _durationToRaisePlatform;

        [SerializeField] private GameObject _pillarGameObject;

        [Header("Trigger")] [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] 
        private string _triggerToSendOnFlip;

        private Animator _animator;

        private bool _flipState;

        private const string _objectRevealAnimEvent = "DoneFlipping";
        private const string _flipAnimTrigger = "Action";

        private void Start()
        {
            _animator = GetComponent<Animator>();
            Events.RegisterEventHandler<BurrowInteractionEvent>(FlipTile);

            _animationEffects = GetComponent<AnimationEffects>();
            _animationEffects.AnimationCallback += KeyFrameEventCallback;
        }

        private void FlipTile(BurrowInteractionEvent e)
        {
            // With _flipOnce set, the first flip leaves _flipState true and every later event
            // returns here.
            if (_flipOnce && _flipState) { return; }

            switch (_flipAction)
            {
                case FlipAction.Spawn:
                    //do instantiating
                    if (_prefabtoSpawn != null && _spawnAnchor != null)
                    {
                        _spawnedObject = Instantiate(_prefabtoSpawn, _spawnAnchor);
                        if (_spawnedObject != null)
                        {
                            _spawnedObject.transform.localPosition = Vector3.zero;
                        }

                        // Only colliders that were enabled are kept and switched off, so
                        // FlipComplete re-enables just those and leaves the prefab's disabled
                        // colliders as they were.
                        _spawnedObjCols = new List<Collider>(_spawnedObject.GetComponentsInChildren<Collider>());
                        // Iterating backwards keeps the indices valid while entries are removed.
                        for (var i = _spawnedObjCols.Count - 1; i >= 0; i--)
                        {
                            if (!_spawnedObjCols[i].enabled) { _spawnedObjCols.Remove(_spawnedObjCols[i]); continue; }
                            _spawnedObjCols[i].enabled = false;

                        }

                        iTween.ScaleFrom(_spawnedObject, Vector3.zero, _durationToRaisePlatform);
                    }
                    break;
                case FlipAction.Move:
                    break;
            }
            
            // The flip animation and the state toggle happen in every mode, including Neither,
            // which has no case of its own.
            _flipState = !_flipState;
            _animator.SetTrigger(_flipAnimTrigger);
        }

        private void FlipComplete()
        {
            switch (_flipAction)
            {
                case FlipAction.Spawn:
                    //enable the colliders on the object
                    for (int i = 0; i < _spawnedObjCols.Count; i++)
                    {
                        _spawnedObjCols[i].enabled = true;
                    }

                    // With a one-time flip, the animator is stopped so the optional wobble
                    // component can take over the settled tile.
                    if (_flipOnce && _wobbleAfterSpawn)
                    {
                        _animator.enabled = false;
                        if (_wobble != null)
                        {
                            _wobble.enabled = true;
                        }
                    }

                    break;
                case FlipAction.Move:
                    _pillarGameObject.SetActive(true);
                    // Raises the whole tile by _unitsToRaisePlatform units after the pillar is
                    // shown.
                    iTween.MoveBy(gameObject, Vector3.up * _unitsToRaisePlatform, _spawnScaleInDuration);
                    break;
            }

            if (!string.IsNullOrEmpty(_triggerToSendOnFlip))
            {
                SharedTrigger.Send(_triggerToSendOnFlip, gameObject);
            }
        }

        private void KeyFrameEventCallback(string eventName)
        {
            // Keyframe names match case-insensitively.
            if (String.Compare(eventName, _objectRevealAnimEvent, StringComparison.OrdinalIgnoreCase) == 0)
            {
                FlipComplete();
            }
        }

        private enum FlipAction
        {
            Spawn,
            Move,
            Neither
        }
    }
}
