/*
 * Pulls a tagged quest item into a slot and reports the placement as quest progress. Each
 * Receptacle registers itself in a static list, and QuestItemAttachment objects are routed to
 * every receptacle with the same tag through AddRemoveActivatorObject. Update captures the first
 * candidate within ActivateDistance, parents it to AttachTransform and moves it there frame by
 * frame. On arrival the receptacle enters the Activated state, sends a +1 QuestEvent keyed by the
 * item's record id, saves its record, hides the item and disables itself. Loading a saved record
 * with a stored id restores the filled state without moving any object.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.Unity.Events;
using Playful.Unity.Extensions;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Records.Helpers;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem
{
    public class Receptacle : Element, ISerializeToObjectTable
    {
        #region Activation Configuration

        /// <summary>
        /// Capture happens when the distance from ActivateTransform is strictly less than this
        /// value.
        /// </summary>
        [Tooltip("The distance at which the activatorObject attaches to the receptacle transform")]
        public float ActivateDistance = 1;

        /// <summary>
        /// Measured from _lastTimeActivated, which is set both when activation completes and when
        /// deactivation happens.
        /// </summary>
        [Tooltip("Cooldown for attaching activator objects to this receptacle")]
        public float ActivateCooldown = 2f;

        [Tooltip("This receptacle will accept any of the specified QuestItem")]
        public QuestItem QuestItem;

        /// <summary>
        /// Filled from QuestItem.name in Awake; used to match attachments and to look up the quest
        /// name.
        /// </summary>
        [HideInInspector]
        public string QuestItemTag;

        #endregion

        #region Activation Transform Configuration

        [Tooltip("Position and Rotation to which the activatorObject attaches")]
        public Transform AttachTransform;

        [Tooltip("Transform that controls activation of the receptacle")]
        public Transform ActivateTransform;

        /// <summary>
        /// In world units per second. Example: at 2, an item 1 unit away reaches AttachTransform in
        /// about 0.5 seconds.
        /// </summary>
        [Tooltip("How quickly the activatorObject moves to the receptacle after activation")]
        public float MoveSpeedToReceptacle = 2f;

        [Tooltip("Saves the activatorObject transform when placed into a receptacle")]
        public bool SaveObjectTransformOnActivate = true;

        [Tooltip("Disable the carryable and context interactor on the object after activation. This prevents picking up the object after it is placed into the receptacle.")]
        public bool DisableCarryableOnActivate = false;

        [Tooltip("Set the object to kinematic on activation. This should probably always be on and not an option, but avoiding changing behavior right now.")]
        public bool SetKinematicOnActivate = false;

        /// <summary>
        /// When set, completing activation also marks a checkpoint through CheckpointManager.
        /// </summary>
        public bool IsCheckpoint = false;

        #endregion

        /// <summary>
        /// These three lists are applied only in SerializeToObjectTable, when reading a record that
        /// holds an activated id.
        /// </summary>
        [Tooltip("List of game objects to enable if we de-serialize as already filled. Disables SharedTriggerables.")]
        public List<GameObject> ObjectsToEnableOnDeserialize = new List<GameObject>();
        [Tooltip("List of game objects to enable if we de-serialize as already filled. Doesn't do anything extra.")]
        public List<GameObject> ObjectsToEnableButNotMessWithOnDeserialize = new List<GameObject>();
        [Tooltip("List of game objects to disable if we de-serialize as already filled.")]
        public List<GameObject> ObjectsToDisableOnDeserialize = new List<GameObject>();

        /// <summary>
        /// Every Receptacle adds itself in Awake; AddRemoveActivatorObject searches this list by
        /// tag.
        /// </summary>
        public static List<Receptacle> s_receptacles = new List<Receptacle>();

        [Tooltip("The object which attaches to the receptacle")]
        private List<GameObject> _activatorObjects = new List<GameObject>();

        #region Private state variables
        private SharedTriggerable[] _triggerables;
        /// <summary>
        /// The item that has been captured or is held; it is null while idle and after
        /// deactivation.
        /// </summary>
        private GameObject _activatorObject;
        private float _lastTimeActivated;
        /// <summary>
        /// These hold the rigidbody's original flags from capture time, so deactivation can restore
        /// them.
        /// </summary>
        private bool _wasUseGravity;
        private bool _wasKinematic;
        #endregion

        /// <summary>
        /// True from the moment of capture. _currentState reaches Activated only once the item
        /// arrives, so Activated can be true while the state is still Activating.
        /// </summary>
        public bool Activated { get; private set; }

        private State _currentState = State.Idle;

        public enum State
        {
            Idle,
            Activating,
            Activated,
            Deactivated
        };

        public class ReceptacleStateChangeEvent : CoreEvent
        {
            public State NewState;

            public ReceptacleStateChangeEvent(State state)
            {
                NewState = state;
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Entering Activated sends a +1 QuestEvent, and
        /// Activated to Deactivated sends -1. Idle and Activating send no quest event.
        /// </summary>
        private void SetCurrentState(State state)
        {
            if (_currentState == state)
            {
                return;
            }

            var questName = QuestManager.Instance.GetQuestNameFromItemTag(QuestItemTag);

            if (state == State.Activated || (state == State.Deactivated && _currentState == State.Activated))
            {
                // _activatedId serves as the QuestEvent's unique source id, so items without a
                // record or Resettable id never change quest progress.
                if (!string.IsNullOrEmpty(_activatedId))
                {
                    QuestManager.Instance.SendEvent(new QuestEvent(_activatedId, questName, (state == State.Activated) ? 1 : ((state == State.Deactivated) ? -1 : 0)));
                }
            }

            // A state event is sent for every real change, including those that sent no quest
            // event.
            this.SendExplicitEvent(new ReceptacleStateChangeEvent(state));
            _currentState = state;
        }

        private string _activatedId;
        private RecordElement _record;

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            var activated = _currentState == State.Activated;

            // Only an Activated receptacle writes its id. Any other state writes null, so on load
            // it stays idle.
            string storedActivatedId = activated ? _activatedId : null;
            stream.Serialize(ref storedActivatedId);

            // For checkpoints, execute function calls and return, to prevent
            // CheckpointResettable from blowing it out.
            if (!stream.IsWriting && !string.IsNullOrEmpty(storedActivatedId))
            {
                _activatedId = storedActivatedId;

                _triggerables = null;
                // Moving from Idle to Activated here also sends the +1 quest event under the
                // restored id.
                SetCurrentState(State.Activated);

                for (int i = 0; i < ObjectsToDisableOnDeserialize.Count; ++i)
                {
                    var target = ObjectsToDisableOnDeserialize[i];
                    if (target == null)
                    {
                        continue;
                    }
                    target.SetActive(false);
                }

                for (int i = 0; i < ObjectsToEnableButNotMessWithOnDeserialize.Count; ++i)
                {
                    var target = ObjectsToEnableButNotMessWithOnDeserialize[i];
                    if (target == null)
                    {
                        continue;
                    }
                    target.SetActive(true);
                }

                // Unlike the previous list, this one also disables any SharedTriggerable on each
                // target before enabling it.
                for (int i = 0; i < ObjectsToEnableOnDeserialize.Count; ++i)
                {
                    var target = ObjectsToEnableOnDeserialize[i];
                    if (target == null)
                    {
                        continue;
                    }

                    var triggerable = target.GetComponent<SharedTriggerable>();
                    if (triggerable != null)
                    {
                        triggerable.enabled = false;
                    }
                    target.SetActive(true);
                }

                // Disabling the component stops Update, so a restored receptacle never captures
                // another item.
                this.enabled = false;
                return;
            }
        }

        void Awake()
        {
            // Requires QuestItem to be assigned.
            QuestItemTag = QuestItem.name;
            s_receptacles.Add(this);
        }

        void Start()
        {
            _triggerables = GetComponents<SharedTriggerable>();
            // The record is registered under the GameObject's name, with Level permanence for both
            // arguments.
            _record = RecordRootComponent.RegisterAttachedElement(name, this, RecordPermanence.Level, RecordPermanence.Level);
        }


        /// <summary>
        /// Several receptacles can share a tag; each one of them gains or loses the candidate.
        /// </summary>
        public static void AddRemoveActivatorObject(QuestItemAttachment questItemAttachment, bool add)
        {
            foreach (var receptacle in s_receptacles)
            {
                if (receptacle.QuestItemTag == questItemAttachment.QuestItemTag)
                {
                    if (add)
                    {
                        receptacle.AddActivatorObject(questItemAttachment.gameObject);
                    }
                    else
                    {
                        receptacle.RemoveActivatorObject(questItemAttachment.gameObject);
                    }
                }
            }
        }

        private void AddActivatorObject(GameObject gameObject)
        {
            _activatorObjects.Add(gameObject);
        }

        private void RemoveActivatorObject(GameObject gameObject)
        {
            _activatorObjects.Remove(gameObject);
        }

        /// <summary>
        /// Chooses the quest source id. A RecordRootComponent id wins. Otherwise a Resettable
        /// supplies its ID, after either storing the receptacle's pose as its reset info or marking
        /// it destroyed. With neither component the id is null.
        /// </summary>
        private void ActivateResettable()
        {
            
            var recordRootComponent = _activatorObject.GetComponent<RecordRootComponent>();
            if (recordRootComponent != null)
            {
                _activatedId = recordRootComponent.Id;
                return;
            }
            
            var resettable = _activatorObject.GetComponent<Resettable>();
            if (resettable != null)
            {
                if (SaveObjectTransformOnActivate)
                {
                    CheckpointManager.SetResetInfo(resettable, new ResettablePositionAndRotation.PositionInfo()
                        {
                            Position = transform.position,
                            Rotation = transform.rotation
                        }
                    );
                }
                else
                {
                    resettable.MarkDestroyed();
                }

                _activatedId = resettable.ID;
            }
            else
            {
                _activatedId = null;
            }
        }

        /// <summary>
        /// True when the object's grandparent has a Receptacle, as it does when the object sits
        /// under an AttachTransform that is a direct child of a receptacle. Unity objects convert
        /// to bool through their null checks.
        /// </summary>
        public static bool FindReceptacleUpwards(GameObject go)
        {
            return go.transform.parent
                   && go.transform.parent.parent
                   && go.transform.parent.parent.GetComponent<Receptacle>();
        }

        private void Update()
        {
            if (_activatorObjects == null || _activatorObjects.Count == 0)
            {
                return;
            }
            
            if (Activated)
            {
                // Deactivation happens only after full activation, when the held item is gone or
                // has been reparented away from AttachTransform.
                if (_currentState == State.Activated && (_activatorObject == null || _activatorObject.transform.parent != AttachTransform))
                {
                    Activated = false;
                    _lastTimeActivated = Time.time;
                    SetCurrentState(State.Deactivated);
                    // We've experienced a de-activation!
                    if (_activatorObject != null)
                    {
                        var r = _activatorObject.GetComponent<Rigidbody>();
                        if (r != null)
                        {

                            // Gravity is switched back on only if it was on at capture, and
                            // kinematic is switched off only if it was off at capture.
                            if (_wasUseGravity)
                            {
                                r.useGravity = true;
                            }

                            if (SetKinematicOnActivate && !_wasKinematic)
                            {
                                r.isKinematic = false;
                            }
                        }
                        _activatorObject = null;
                    }

                    _wasUseGravity = false;
                    _wasKinematic = false;

                    return;
                }

                // While Activating, kinematic and the parent are re-applied every frame in case
                // something else changed them.
                if (SetKinematicOnActivate)
                {
                    var r = _activatorObject.GetComponent<Rigidbody>();
                    if (r != null)
                    {
                        r.isKinematic = true;
                    }
                }

                _activatorObject.transform.parent = AttachTransform;

                _activatorObject.transform.position = Vector3.MoveTowards(_activatorObject.transform.position, AttachTransform.position, MoveSpeedToReceptacle * Time.deltaTime);
                _activatorObject.transform.rotation = AttachTransform.rotation;

                // Activation completes once the offset to AttachTransform no longer exceeds the
                // nominal magnitude checked by ExceedsNominalMagnitude.
                if (!(_activatorObject.transform.position - AttachTransform.position).ExceedsNominalMagnitude())
                {
                    // We've experienced an activation!
                    if(_currentState != State.Activated)
                    {
                        SetCurrentState(State.Activated);
                        if (_record != null)
                        {
                            // Writes the record immediately, so the Activated state and its id are
                            // stored.
                            _record.SerializeToTable();
                        }
                        _lastTimeActivated = Time.time;

                        if (_triggerables != null)
                        {
                            foreach (var triggerable in _triggerables)
                            {
                                // Turning each SharedTriggerable off and on again runs its
                                // OnDisable and OnEnable.
                                triggerable.enabled = false;
                                triggerable.enabled = true;
                            }
                        }

                        // Avoid re-dirtying state
                        var rememberDestruction = _activatorObject.GetComponent<RememberDestruction>();
                        if (rememberDestruction != null)
                        {
                            rememberDestruction.MarkDestroyed();
                        }

                        // The placed item is hidden; the receptacle itself stands in for it from
                        // now on.
                        _activatorObject.SetActive(false);

                        Vector3 checkpointPosition;
                        if (IsCheckpoint && CheckpointManager.GetOrCreateCheckpointPosition(out checkpointPosition))
                        {
                            CheckpointManager.MarkCheckpoint(checkpointPosition, false, false, false);
                        }

                        this.enabled = false;
                    }
                }

                return;
            }

            // Example: with a cooldown of 2 and a deactivation at t=10, nothing is captured before
            // t=12.
            if (Time.time < (_lastTimeActivated + ActivateCooldown))
            {
                return;
            }
            foreach (var activatorObject in _activatorObjects)
            {
                if(FindReceptacleUpwards(activatorObject))
                {
                    continue;
                }
                // Distance is measured to ActivateTransform, while the item is pulled to
                // AttachTransform.
                var distance = Vector3.Distance(ActivateTransform.transform.position, activatorObject.transform.position);
                if (distance < ActivateDistance && !Activated)
                {
                    // If the player is carrying this item, they are made to drop it before it is
                    // captured.
                    if (PlayerController.Instance.PickedUpObject && PlayerController.Instance.PickedUpObject.gameObject == activatorObject)
                    {
                        PlayerController.Instance.TryDropPickup(false, true);
                    }
                    
                    if(DisableCarryableOnActivate)
                    {
                        var carryable = activatorObject.GetComponentInChildren<Carryable>();
                        if (carryable)
                        {
                            carryable.enabled = false;
                        }

                        var contextInteractor = activatorObject.GetComponentInChildren<ContextInteractor>();
                        if (contextInteractor)
                        {
                            contextInteractor.enabled = false;
                        }
                    }

                    // The item is parented straight away, so Update's Activated branch moves it
                    // from the next frame on.
                    _activatorObject = activatorObject;
                    _activatorObject.transform.parent = AttachTransform;
                    var r = _activatorObject.GetComponent<Rigidbody>();
                    if (r != null)
                    {
                        _wasUseGravity = r.useGravity;
                        r.useGravity = false;

                        if (SetKinematicOnActivate)
                        {
                            _wasKinematic = r.isKinematic;
                            r.isKinematic = true;
                        }
                    }

                    Activated = true;

                    
                    ActivateResettable();

                    SetCurrentState(State.Activating);
                    // Only the first candidate in range is taken in a frame; the rest wait,
                    // because Activated is now true.
                    return;
                }

            }
        }

        void OnDrawGizmos()
        {
            // Returns early only when AttachTransform is missing; ActivateTransform is used
            // without a check.
            if (AttachTransform == null)
            {
                return;
            }
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(ActivateTransform.position, ActivateDistance);
            Gizmos.DrawLine(ActivateTransform.position, AttachTransform.position);
            Gizmos.color = Color.white;
        }

    }
}
