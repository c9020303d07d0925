/*
 * Runs a timed collection challenge: once TriggeringObject is destroyed, hidden sequence items
 * appear one after another and the player must clear them all before the timer ends. Start orders
 * the items and derives the timing. It keeps hidden originals and an inactive copy of the trigger
 * as templates, and puts clones in the items' place. Update starts the sequence, drives the timer
 * audio and flashing, and grants the reward once no item remains. EnableSequence reveals the items
 * and calls Fail when the grace period ends; Fail rebuilds items and trigger from the templates
 * for a retry. A stored completed state destroys the whole setup.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Audio;
using Playful.Unity.Events;
using UnityEngine;
using AccessStream = Playful.SuperLucky.Records.ObjectTable.AccessStream;

public class TimedSequenceChallenge : MonoBehaviour, ISerializeToObjectTable
{
    public bool AutoCalculateTiming = true;
    public float ActivationDuration = 1.0f;
    public float GracePeriodAfterActivationComplete = 3.0f;
    public float RewardDelay = 0.1f;
    public GameObject TriggeringObject;
    /// <summary>
    /// Inactive copy made in Start; Fail instantiates from it under _originalTriggeringParent to
    /// restore the trigger.
    /// </summary>
    private GameObject _originalTriggeringObject;
    private Transform _originalTriggeringParent;
    public GameObject First;
    public GameObject Reward;

    public float SlowFlashInterval = 1.0f;
    public float FastFlashInterval = 0.25f;
    /// <summary>
    /// Seconds left at which the end warning plays; it is also subtracted from the total duration
    /// when scaling the timer parameter.
    /// </summary>
    public const float FastFlashTimeRemaining = 2.0f;
    [SerializeField]
    private List<GameObject> SequenceItems;
    /// <summary>
    /// Hidden originals, index-aligned with SequenceItems and _originalSequenceParents, which Fail
    /// clones again.
    /// </summary>
    private List<GameObject> _originalSequence = new List<GameObject>();
    private List<Transform> _originalSequenceParents = new List<Transform>();

    /// <summary>
    /// True from DoSequence until Fail; Update only tracks items while it is set.
    /// </summary>
    private bool _startedSequence;
    private bool _replacedLastCollectedSound;
    private Coroutine _currentSequence;
    private float _nextFlash;
    /// <summary>
    /// Time.time at which the grace period ends, set by EnableSequence.
    /// </summary>
    private float _endTime;
    /// <summary>
    /// Persisted flag, set once every item is gone and read back through SerializeToObjectTable to
    /// skip the challenge.
    /// </summary>
    private bool _rewardActivated;
    private bool _playedWarning;

    [SerializeField]
    [SharedTrigger(VisualLinkType.Trigger, true)]
    private string _triggerToSendOnStart;

    [SerializeField]
    [SharedTrigger(VisualLinkType.Trigger, true)]
    private string _triggerToSendOnEnd;

    [SerializeField]
    [SharedTrigger(VisualLinkType.Trigger, false)]
    private string _altTriggerToForceFailure;

    private const string _triggerToForceFailure = "PlayerDeathFallTrigger";
    
    [SerializeField]
    [Tooltip("If true, Trigger To Send On End is only sent if the player successfully completed the Timed Sequence.")]
    private bool _onlySendEndTriggerOnSuccess;

    // Audio
    public string SFXTimerStart = "Foxberry_TimerStart";
    public string SFXTimerRTPC = "RTPC_FoxberryTimer";
    public string SFXTimerSecondsRTPC = "RTPC_FoxberryTimerSeconds";
    public string SFXSuccess = "Foxberry_CollectionComplete";
    public string SFXFail = "Foxberry_CollectionFail";
    public string SFXEndWarning = "Foxberry_CollectionEndWarning";

    [SerializeField]
    private bool _onlyRememberAtCheckpoint = true;

    private RecordElement _recordElement;

    public void SerializeToObjectTable(AccessStream stream)
    {
        stream.Serialize(ref _rewardActivated);
        // On reading a completed state, the trigger and this object are destroyed so the finished
        // challenge does not reappear.
        if (!stream.IsWriting && _rewardActivated)
        {
            // Just delete everything if the trigger has completed according to stored data.
            Destroy(TriggeringObject);
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        RecordPermanence startingState, endingState;
        // Hub challenges keep both states on disk. Elsewhere the starting state lasts to the
        // checkpoint or level, and the ending state to the level.
        if (GameConfiguration.IsInHub)
        {
            startingState = RecordPermanence.Disk;
            endingState = RecordPermanence.Disk;
        }
        else
        {
            startingState = _onlyRememberAtCheckpoint ? RecordPermanence.Checkpoint : RecordPermanence.Level;
            endingState = RecordPermanence.Level;
        }

        _recordElement = RecordRootComponent.RegisterAttachedElement(this, startingState, endingState);

        // If stored data has already marked the reward as activated, none of the setup below runs.
        if (_rewardActivated)
        {
            return;
        }

        // With no list set in the inspector, the order is built from the children by a
        // nearest-neighbour walk from First, or from this object when First is null. For example,
        // children at x = 5, 1, 2 with First at x = 0 give the order 1, 2, 5.
        if (SequenceItems.Count == 0)
        {
            SequenceItems = new List<GameObject>(transform.childCount);

            // Create our list of sequence items based on the proximity of the parent to the previous one.
            LinkedList<GameObject> listOfAllItems = new LinkedList<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                listOfAllItems.AddLast(transform.GetChild(i).gameObject);
            }

            Vector3 sortingTestPosition = transform.position;
            if (First != null)
            {
                sortingTestPosition = First.transform.position;
            }

            while (listOfAllItems.Count > 0)
            {
                LinkedListNode<GameObject> currentItem = listOfAllItems.First;
                LinkedListNode<GameObject> closestItem = currentItem;
                // -1 means no distance has been taken yet, so the first node wins before any
                // comparison. Squared distances keep the order of true distances, and strict <
                // keeps the earlier child on ties.
                float closestMagnitude = -1.0f;

                while (currentItem != null)
                {
                    LinkedListNode<GameObject> next = currentItem.Next;
                    float mag = (currentItem.Value.transform.position - sortingTestPosition).sqrMagnitude;
                    if (closestMagnitude < 0.0f ||
                        mag < closestMagnitude)
                    {
                        closestMagnitude = mag;
                        closestItem = currentItem;
                    }
                    currentItem = next;
                }

                SequenceItems.Add(closestItem.Value);
                // The next search starts from the item just picked.
                sortingTestPosition = closestItem.Value.transform.position;
                listOfAllItems.Remove(closestItem);
            }
        }

        if (AutoCalculateTiming)
        {
            // Add up all the total distance for all the platforms.
            float dist = 0;
            // GracePeriodAfterActivationComplete ends as 0.25 times the summed path length, and
            // fewer than two items leave it unchanged. Four items 2 units apart give 6 units, a
            // 1.5 s grace and a 1.0 s activation: 2.5 s in all.
            for (int i = 1; i < SequenceItems.Count; i++)
            {
                dist += Vector3.Distance(SequenceItems[i - 1].transform.position, SequenceItems[i].transform.position);

                // 0.25 comes from that all the platforms are 0.5s units in size.
                GracePeriodAfterActivationComplete = 0.25f * dist;
            }

            ActivationDuration = 0.25f * SequenceItems.Count;
        }

        if (TriggeringObject != null)
        {
            // Store the triggering object.
            _originalTriggeringObject = Instantiate(TriggeringObject);
            _originalTriggeringObject.SetActive(false);
            _originalTriggeringParent = TriggeringObject.transform.parent;
        }

        
        _replacedLastCollectedSound = false;

        // Only normal mode or no active mode runs the challenge; otherwise this component is
        // removed before the items are hidden.
        if (Game.ActiveMode != null && !(Game.ActiveMode is NormalModeController))
        {
            // Safety in case someone decided be a bit clever.
            Destroy(this);
            return;
        }
        
        for (int i = 0; i < SequenceItems.Count; i++)
        {
            // Hide the sequence items to give the illusion of a sequence occuring.
            GameObject child = SequenceItems[i];
            // Hidden first so the clone below is also created inactive until EnableSequence
            // reveals it.
            child.SetActive(false);

            Trinket trinket = HelperFunctions.FindComponent<Trinket>(child);
            if (trinket != null)
            {
                // Set trinket state to not save to permanence storage.
                trinket.IgnorePermanence = true;
            }

            // Store the original sequence and backup the stage.
            _originalSequence.Add(child);

            // The clone takes part in the attempt while the hidden original stays as the template
            // for Fail; its parent is recorded at the same index.
            SequenceItems[i] = Instantiate(child, child.transform.parent);
            _originalSequenceParents.Add(child.transform.parent);
        }

        if (Reward != null)
        {
            Reward.SetActive(false);
        }

        // The constant name is non-empty, so its failure trigger is always listened for, along
        // with the optional alternate one.
        if (!string.IsNullOrEmpty(_triggerToForceFailure))
        {
            SharedTrigger.Listen(this, forceFailSequence, _triggerToForceFailure, -1f);
        }
        
        if (!string.IsNullOrEmpty(_altTriggerToForceFailure))
        {
            SharedTrigger.Listen(this, forceFailSequence, _altTriggerToForceFailure, -1f);
        }
    }

    private void ActivateReward()
    {
        // Play success here.
        PlayfulAudio.PostEvent(SFXSuccess);

        if (Reward != null)
        {
            Reward.SetActive(true);
            PlayEffectOnEnable.PrimeAndPlay(Reward);
        }

        // Destroying this object ends the challenge, while the reward stays active.
        Destroy(gameObject);
        Destroy(TriggeringObject);
    }

    private void Fail()
    {
        // There is nothing to reset before a start or after a success, so a late timeout after the
        // reward does nothing.
        if (!_startedSequence || _rewardActivated)
        {
            return;
        }

        // Play fail here.
        PlayfulAudio.PostEvent(SFXFail);
        
        for (int i = 0; i < SequenceItems.Count; i++)
        {
            GameObject item = SequenceItems[i];
            if (item != null)
            {
                // Items already gone are skipped, but every slot is refilled with a fresh inactive
                // clone of its original.
                Destroy(item);
            }

            // Destroy the current platform and recreate it from the original.
            SequenceItems[i] = Instantiate(_originalSequence[i], _originalSequenceParents[i]);
        }

        _startedSequence = _playedWarning = false;
        _endTime = 0;
        _nextFlash = 0;

        if (_originalTriggeringObject != null)
        {
            // Start back at the course's beginning.
            TriggeringObject = Instantiate(_originalTriggeringObject, _originalTriggeringParent);
            // A live trigger again makes Update wait for its destruction before the next attempt.
            TriggeringObject.SetActive(true);
        }

        // With _onlySendEndTriggerOnSuccess set, failures send no end trigger; success always
        // sends it from Update.
        if (!_onlySendEndTriggerOnSuccess)
        { 
            SharedTrigger.Send(this, _triggerToSendOnEnd, gameObject, ClockworkTriggerType.Manual);
        }
    }

    private void DoSequence()
    {
        if (_startedSequence)
        {
            return;
        }

        _startedSequence = true;
        // EnableSequence runs up to its first yield inside this call, so _endTime is set before
        // the start trigger is sent.
        _currentSequence = StartCoroutine(EnableSequence());
        SharedTrigger.Send(this, _triggerToSendOnStart, gameObject, ClockworkTriggerType.Manual);
    }

    private void forceFailSequence()
    {
        // The coroutine is stopped first so its own timeout cannot call Fail again during the next
        // attempt.
        if (_currentSequence != null)
        {
            StopCoroutine(_currentSequence);
            _currentSequence = null;
        }

        Fail();
    }
    
    private void Update()
    {
        if (!_startedSequence)
        {
            // Start the sequence when the triggering object has been destroyed.
            if (TriggeringObject == null)
            {
                DoSequence();
            }

            return;
        }

        int aliveItems = 0;
        GameObject lastAliveItem = null;
        for (int i = 0; i < SequenceItems.Count; i++)
        {
            // Items not yet revealed still count; only destroyed ones drop out.
            if (SequenceItems[i] != null)
            {
                aliveItems++;
                lastAliveItem = SequenceItems[i];
            }
        }

        if (aliveItems > 0)
        {
            _rewardActivated = false;

            // Update our grace period.
            float timeRemaining = _endTime - Time.time;

            // Set the timer audio parameter.
            float total = GetTotalDuration() - FastFlashTimeRemaining;
            // t goes from 0 to 1 as the clock runs down, spread over the total duration less the
            // warning window. With 10 s in all, total is 8, so t is 0 with 8 s or more left, 0.5
            // at 4 s and 1 at 0 s. A total duration of 2 s or less keeps t at 0.
            float t = total > 0.0f ? (1.0f - Mathf.Clamp01(timeRemaining / total)) : 0.0f;
            PlayfulAudio.SetRTPC(SFXTimerRTPC, t);

            if (!_playedWarning && timeRemaining < FastFlashTimeRemaining)
            {
                _playedWarning = true;
                PlayfulAudio.PostEvent(SFXEndWarning);
            }

            if (Time.time > _nextFlash)
            {
                // The flash interval shrinks with t: with the default intervals it is 1.0 s at t =
                // 0, 0.625 s at t = 0.5 and 0.25 s at t = 1.
                _nextFlash = Time.time + Mathf.Lerp(SlowFlashInterval, FastFlashInterval, t);
                for (int i = 0; i < SequenceItems.Count; i++)
                {
                    GameObject item = SequenceItems[i];
                    if (item != null &&
                        item.activeInHierarchy)
                    {
                        // Only visible items flash, and the flash component is added on first use.
                        FlashRenderersThenDestroySelf flash = HelperFunctions.EnsureComponent<FlashRenderersThenDestroySelf>(item);
                        flash.ManualFlash = true;
                        flash.DoFlash();
                    }
                }
            }

            // The last remaining item gets a different collect sound, once.
            if (aliveItems == 1 &&
               lastAliveItem != null && !_replacedLastCollectedSound)
            {
                FairyCollectable fairy = lastAliveItem.GetComponent<FairyCollectable>();
                if (fairy != null)
                {
                    fairy.CollectSound = "foxberry_collect_last_coin";
                    _replacedLastCollectedSound = true;
                }
            }
        }
        else if (!_rewardActivated)
        {
            // With all items gone and the reward still pending, this branch runs once: it records
            // the completion and sends the end trigger before the delayed reward.
            _rewardActivated = true;

            _recordElement.MarkDirty();

            SharedTrigger.Send(this, _triggerToSendOnEnd, gameObject, ClockworkTriggerType.Manual);
            // ActivateReward runs RewardDelay seconds later and destroys this object.
            StaticCoroutine.Do(ActivateReward, RewardDelay);
        }
    }

    private float GetTotalDuration()
    {
        return ActivationDuration + GracePeriodAfterActivationComplete;
    }

    private IEnumerator EnableSequence()
    {
        // An empty list returns at once, so Update grants the reward on the next frame.
        if (SequenceItems.Count == 0)
        {
            yield break;
        }

        // Activate sequence items derived from the amount it'd take to go through the duration of the event. That is, if
        // the event lasts two seconds and there's four platforms, then activate a platform every half second.
        float enableDelay = ActivationDuration / SequenceItems.Count;
        float totalDuration = GetTotalDuration();
        _endTime = Time.time + totalDuration;

        PlayfulAudio.SetRTPC(SFXTimerSecondsRTPC, totalDuration);
        PlayfulAudio.PostEventAttached(SFXTimerStart, transform);
        PlayfulAudio.SetRTPC(SFXTimerRTPC, 0.0f);

        // Each item is shown in order, and the wait follows every item including the last, so
        // revealing takes ActivationDuration in all; destroyed items still use their share of
        // time.
        for (int i = 0; i < SequenceItems.Count; i++)
        {
            GameObject currentItem = SequenceItems[i];
            if (currentItem != null)
            {
                PlayEffectBeforeEnable effect = currentItem.GetComponent<PlayEffectBeforeEnable>();
                TimedSequenceItem timedSequenceItem = currentItem.GetComponentInChildren<TimedSequenceItem>();
                
                if (timedSequenceItem != null)
                {
                    // Item i gets material i modulo that item's material count.
                    timedSequenceItem.ApplyMaterials(i);
                }

                // A PlayEffectBeforeEnable component takes over showing the item; otherwise the
                // item is activated and its enable effect played here.
                if (effect != null)
                {
                    effect.DoTheThing();
                }
                else
                {
                    currentItem.SetActive(true);
                    PlayEffectOnEnable.PrimeAndPlay(currentItem);
                }
            }

            yield return new WaitForSeconds(enableDelay);
        }

        // Allow the user to attempt to finish the set.
        yield return new WaitForSeconds(GracePeriodAfterActivationComplete);
        // Reaching the end of the grace period counts as failure; after a success, Fail returns
        // early.
        Fail();
    }

    private void OnDrawGizmos()
    {
        // Draws the editor links for the start, end and alternate failure triggers.
        VisualLinkManager.DrawOutputTrigger(_triggerToSendOnStart, this);
        VisualLinkManager.DrawOutputTrigger(_triggerToSendOnEnd, this);
        VisualLinkManager.DrawInputTrigger(_altTriggerToForceFailure, this);
    }
}
