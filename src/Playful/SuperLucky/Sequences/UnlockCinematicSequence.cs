/*
 * Runs a shelf-browsing mode while a linked cutscene is active. The cutscene's start and end
 * shared triggers switch _isInSequence on and off. Each frame in that mode, Update reads the
 * player's input through EvaluateInput: the stick moves a selection index over
 * _unlockableAttachments, Jump pulls the selected item toward _unlockInspectionTransform or opens
 * it, and Interact ends the sequence. The inspected and previously inspected items, the index and
 * the input latch are shared between EvaluateInput, Update and DoInspectUnlock. A bobbing
 * indicator marks the selected item.
 */
namespace Playful.SuperLucky.Sequences
{
    using Playful.Events;
    using Playful.SuperLucky.Gameplay.Player;
    using Playful.SuperLucky.Input;
    using Playful.SuperLucky.UnlockTracking;
    using Playful.Unity.Events;
    using System.Collections.Generic;
    using UnityEngine;

    public class UnlockCinematicSequence : Element
    {
        [SerializeField]
        private CutsceneSequence _cutsceneSequence;

        [Tooltip("List of all unlockables in the scene in the order they appear (usually on the display shelf)")]
        [SerializeField]
        private List<UnlockableAttachment> _unlockableAttachments;

        /// <summary>
        /// Row width of the shelf layout. Vertical stick input moves the selection by this many
        /// entries, so it has to match how _unlockableAttachments is ordered.
        /// </summary>
        [SerializeField]
        private int _numUnlocksInRow = 6;

        [Tooltip("Game object in the scene used to indicate the current item selected")]
        [SerializeField]
        private GameObject _inspectionIndicator;

        [Tooltip("Effect to play when the unlock is opened for the first time")]
        [SerializeField]
        private string _unlockEffect = "TreasureChestPoof";

        [Tooltip("Transform the unlock moves to for closer inspection (right infront of the camera)")]
        [SerializeField]
        private Transform _unlockInspectionTransform;
        /// <summary>
        /// Units per second that the inspected item moves toward the inspection transform, and that
        /// the previous item moves back to its start.
        /// </summary>
        [SerializeField]
        private float _unlockInspectionMoveSpeed = 50.0f;
        /// <summary>
        /// Degrees per second applied while the player turns an inspected item with the view stick.
        /// </summary>
        [SerializeField]
        private float _unlockInspectionRotationSpeed = 100.0f;

        private string _startSharedTrigger = string.Empty;
        private string _endSharedTrigger = string.Empty;
        private bool _isInSequence = false;
        private bool _shouldDoInspection = false;

        /// <summary>
        /// Item currently pulled out for inspection. While it is non-null, stick input rotates it
        /// instead of moving the selection.
        /// </summary>
        private UnlockableAttachment _currentInspectionAttachment;
        /// <summary>
        /// Item that was just put back. Update keeps easing it toward its initial pose until
        /// another selection overwrites it.
        /// </summary>
        private UnlockableAttachment _previousInspectionAttachment;
        /// <summary>
        /// Latch that allows one selection step per stick push. It reopens only once both axes
        /// return inside ±0.4.
        /// </summary>
        private bool _canChangeInspectionIndex = true;
        private int _inspectionIndex;

        private void Start()
        {
            // Without a cutscene no trigger is listened to, so _isInSequence stays false and
            // Update keeps the indicator hidden.
            if (this._cutsceneSequence == null)
            {
                return;
            }

            this._startSharedTrigger = this._cutsceneSequence.GetStartSharedTrigger();
            this._endSharedTrigger = this._cutsceneSequence.GetEndSharedTrigger();

            if (!string.IsNullOrEmpty(this._startSharedTrigger))
            {
                SharedTrigger.Listen(this, this.OnStartSequence, this._startSharedTrigger);
            }

            if (!string.IsNullOrEmpty(this._endSharedTrigger))
            {
                SharedTrigger.Listen(this, this.OnEndSequence, this._endSharedTrigger);
            }
        }

        private void OnStartSequence()
        {
            this._isInSequence = true;
        }

        private void OnEndSequence()
        {
            this._isInSequence = false;
        }

        /// <summary>
        /// Applies one frame of input. Jump only requests an inspection, which Update handles
        /// afterward. Interact leaves the sequence. The stick either moves the selection or rotates
        /// the inspected item.
        /// </summary>
        private void EvaluateInput(PlayerInputManager input)
        {
            if (input.JumpDown)
            {
                this._shouldDoInspection = true;
            }

            if (input.InteractDown)
            {
                // Leaving puts the inspected item straight back at its initial position and clears
                // both references, so Update stops moving any item.
                if (this._currentInspectionAttachment != null)
                {
                    this._currentInspectionAttachment.transform.position = this._currentInspectionAttachment.InitialPosition;
                }
                this._currentInspectionAttachment = null;
                this._previousInspectionAttachment = null;
                this._shouldDoInspection = false;
                // Sends the cutscene's end trigger, the same name Start listens on.
                SharedTrigger.Send(this._endSharedTrigger, this.gameObject, ClockworkTriggerType.Manual);
                return;
            }
            else if (this._currentInspectionAttachment == null)
            {
                if (this._canChangeInspectionIndex)
                {
                    // X is tested before Y, so a diagonal push moves sideways only. Example with
                    // 12 items and rows of 6: from index 8, a down push would reach 14, which is
                    // not below 12, so the index stays 8. An up push from 8 gives 2.
                    if (input.RawInput.x > 0.5f)
                    {
                        ++this._inspectionIndex;
                        this._canChangeInspectionIndex = false;
                    }
                    else if (input.RawInput.x < -0.5f)
                    {
                        --this._inspectionIndex;
                        this._canChangeInspectionIndex = false;
                    }
                    else if (input.RawInput.y < -0.5f)
                    {
                        if (this._inspectionIndex + this._numUnlocksInRow < this._unlockableAttachments.Count)
                        {
                            this._inspectionIndex += this._numUnlocksInRow;
                        }

                        this._canChangeInspectionIndex = false;
                    }
                    else if (input.RawInput.y > 0.5f)
                    {
                        if (this._inspectionIndex - this._numUnlocksInRow >= 0)
                        {
                            this._inspectionIndex -= this._numUnlocksInRow;
                        }

                        this._canChangeInspectionIndex = false;
                    }
                }
                else if (input.RawInput.x <= 0.4f && input.RawInput.x >= -0.4f && input.RawInput.y <= 0.4f && input.RawInput.y >= -0.4f)
                {
                    this._canChangeInspectionIndex = true;
                }
            }
            else
            {
                // RotateAround takes degrees. At 100 per second and a 0.02 s frame, the item turns
                // 2 degrees about its own position: around world up for horizontal view input, and
                // around world right for vertical view input.
                if (input.ViewInput.x > 0.5f)
                {
                    this._currentInspectionAttachment.transform.RotateAround(this._currentInspectionAttachment.transform.position, Vector3.up, (-this._unlockInspectionRotationSpeed) * Time.deltaTime);
                }

                if (input.ViewInput.x < -0.5f)
                {
                    this._currentInspectionAttachment.transform.RotateAround(this._currentInspectionAttachment.transform.position, Vector3.up, (this._unlockInspectionRotationSpeed) * Time.deltaTime);
                }

                if (input.ViewInput.y > 0.5f)
                {
                    this._currentInspectionAttachment.transform.RotateAround(this._currentInspectionAttachment.transform.position, Vector3.right, this._unlockInspectionRotationSpeed * Time.deltaTime);
                }

                if (input.ViewInput.y < -0.5f)
                {
                    this._currentInspectionAttachment.transform.RotateAround(this._currentInspectionAttachment.transform.position, Vector3.right, (-this._unlockInspectionRotationSpeed) * Time.deltaTime);
                }
            }

            // Sideways steps are not bounded, so the index is clamped here. From the last of 12
            // items, a right push gives 12, which is pulled back to 11. An empty list yields -1
            // and then 0.
            if (this._inspectionIndex >= this._unlockableAttachments.Count)
            {
                this._inspectionIndex = this._unlockableAttachments.Count - 1;
            }

            if (this._inspectionIndex < 0)
            {
                this._inspectionIndex = 0;
            }
        }

        private void Update()
        {
            // Outside the sequence the selection returns to index 0, so every entry into the
            // sequence starts at the first item.
            if (!this._isInSequence || UnlockTracker.Instance == null)
            {
                if (this._inspectionIndicator != null)
                {
                    this._inspectionIndicator.SetActive(false);
                }
                this._inspectionIndex = 0;
                return;
            }
            else
            {
                if (this._inspectionIndicator != null)
                {
                    this._inspectionIndicator.SetActive(true);
                }
            }

            PlayerInputManager input = PlayerController.Instance.Input;

            this.EvaluateInput(input);

            // Inspection runs after input, so a jump seen this frame acts at once. The jump press
            // is then consumed on the shared input manager and the request is cleared.
            if (this._shouldDoInspection)
            {
                this.DoInspectUnlock();
                input.ConsumeJumpButton();
                this._shouldDoInspection = false;
            }

            if (this._currentInspectionAttachment != null && this._unlockInspectionTransform != null)
            {
                // MoveTowards never overshoots, so the item stops exactly on the inspection
                // transform.
                this._currentInspectionAttachment.transform.position = Vector3.MoveTowards(this._currentInspectionAttachment.transform.position, this._unlockInspectionTransform.position, this._unlockInspectionMoveSpeed * Time.deltaTime);
            }

            if (this._previousInspectionAttachment != null)
            {
                this._previousInspectionAttachment.transform.position = Vector3.MoveTowards(this._previousInspectionAttachment.transform.position, this._previousInspectionAttachment.InitialPosition, this._unlockInspectionMoveSpeed * Time.deltaTime);
                // Rotation is restored at a fixed 500 degrees per second, independent of the
                // inspection rotation speed.
                this._previousInspectionAttachment.transform.rotation = Quaternion.RotateTowards(this._previousInspectionAttachment.transform.rotation, this._previousInspectionAttachment.InitialRotation, 500.0f * Time.deltaTime);
            }

            if (this._inspectionIndicator != null)
            {
                // The indicator bobs over the selected item's start position between -0.15 and
                // +0.15 units. It follows a sine with period 2π/10, about 0.63 s.
                this._inspectionIndicator.transform.position = this._unlockableAttachments[this._inspectionIndex].InitialPosition + Vector3.up * 0.15f * Mathf.Sin(Time.time * 10.0f);
            }
        }

        /// <summary>
        /// Handles a Jump press. With nothing inspected, the selected item is pulled out. An
        /// inspected item that is unlocked in UnlockTracker and not yet opened is opened in place.
        /// Otherwise the same item is put back. Because the index does not change while an item is
        /// inspected, the else branch then always deselects. Update calls this only after
        /// confirming that UnlockTracker.Instance exists.
        /// </summary>
        public void DoInspectUnlock()
        {
            if (this._currentInspectionAttachment != null && !this._currentInspectionAttachment.IsOpened() && this._currentInspectionAttachment.Unlockable && UnlockTracker.Instance.IsItemUnlocked(this._currentInspectionAttachment.Unlockable))
            {
                // Snapping to the inspection rotation discards any turning by the player before
                // the item opens.
                this._currentInspectionAttachment.transform.rotation = this._unlockInspectionTransform.rotation;
                this._currentInspectionAttachment.OpenUnlock();
                Effect.Play(this._unlockEffect, null, this._currentInspectionAttachment.transform.position, false, false);
            }
            else if (this._inspectionIndex >= 0 && this._inspectionIndex < this._unlockableAttachments.Count)
            {
                bool deselected = this._currentInspectionAttachment == this._unlockableAttachments[this._inspectionIndex];
                // An earlier item still easing home is snapped back now.
                // _previousInspectionAttachment is about to be overwritten, and that item would
                // otherwise be left part-way.
                if (this._previousInspectionAttachment != null && !deselected)
                {
                    this._previousInspectionAttachment.transform.position = this._previousInspectionAttachment.InitialPosition;
                    this._previousInspectionAttachment.transform.rotation = this._previousInspectionAttachment.InitialRotation;
                }

                this._previousInspectionAttachment = this._currentInspectionAttachment;
                this._currentInspectionAttachment = deselected ? null : this._unlockableAttachments[this._inspectionIndex];

                // Each side gets an InspectUnlockEvent: false goes to the item being put away,
                // true to the one being pulled out.
                if (this._previousInspectionAttachment != null)
                {
                    this._previousInspectionAttachment.SendEvent(new Playful.SuperLucky.Events.InspectUnlockEvent(false));
                }

                if (this._currentInspectionAttachment != null)
                {
                    this._currentInspectionAttachment.SendEvent(new Playful.SuperLucky.Events.InspectUnlockEvent(true));
                }
            }
        }
    }
}
