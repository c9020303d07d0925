/*
 * A singleton MonoBehaviour, created on first use, spreads work over frames. Each Update tries up
 * to 20 queued one-shot actions, advances the plain repeated list by 20 actions, and advances each
 * stepped list by a fraction of its size. A list with step N therefore passes through all its
 * actions about once every N/0.75 frames, while step 1 runs them all each frame.
 * AddDynamicallyStepped registers one callback at steps 1, 2, 4 and 10, plus a selector at step
 * 300 that enables only the copy matching the distance to a tracked object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DelayedWork : MonoBehaviour
{
    public const float DefaultWorkScalar = 0.75f;
    /// <summary>
    /// These are squared distances compared against sqrMagnitude, so no square root is taken; 3600
    /// is 60 units squared, 8100 is 90 and 32400 is 180.
    /// </summary>
    public const float Step1SquareDistance = 3600f;
    public const float Step2SquareDistance = 8100f;
    public const float Step3SquareDistance = 32400f;
    public const float Step4SquareDistance = 129600f;
    /// <summary>
    /// Counts dequeue attempts, not completed actions; a disabled action that is re-enqueued still
    /// uses up one attempt.
    /// </summary>
    public const int ActionsPerFrame = 20;

    private static DelayedWork _instance;

    private float _workScalar = 0.75f;
    /// <summary>
    /// Advanced by a fixed 20 actions per frame, separately from the stepped lists below.
    /// </summary>
    private CyclingWorkList _repeatedWork = new CyclingWorkList(1);
    private Queue<DelayedWorkAction> _singleWork = new Queue<DelayedWorkAction>();
    private List<CyclingWorkList> _steppedCyclingWork = new List<CyclingWorkList>();

    /// <summary>
    /// Unity's overloaded null comparison makes a destroyed instance count as null, so a new
    /// GameObject is created after the old one is gone.
    /// </summary>
    private static void EnsureInstance()
    {
        if (_instance == null)
        {
            _instance = new GameObject("_DelayedWork").AddComponent<DelayedWork>();
        }
    }

    /// <summary>
    /// Does nothing before any work has been added, because it never creates the instance; while
    /// disabled, Update stops and no queued or repeated work runs.
    /// </summary>
    public static void SetEnabled(bool enabled)
    {
        if (_instance == null)
        {
            return;
        }
        if (_instance.enabled != enabled)
        {
            _instance.enabled = enabled;
        }
    }

    public static void AddSingle(DelayedWorkAction work)
    {
        if (work != null)
        {
            EnsureInstance();
            _instance._singleWork.Enqueue(work);
        }
    }

    public static void AddRepeated(DelayedWorkAction work)
    {
        if (work != null)
        {
            EnsureInstance();
            _instance._repeatedWork.Add(work);
        }
    }

    /// <summary>
    /// Actions with the same step share one list from FindOrCreateList; a step of zero or less adds
    /// nothing.
    /// </summary>
    public static void AddRepeated(DelayedWorkAction work, int step)
    {
        EnsureInstance();
        if (work != null && step > 0)
        {
            _instance.FindOrCreateList(step).Add(work);
        }
    }

    public static void AddDynamicallyStepped(GameObject trackedGameObject, Component target, Action<float> workCallback)
    {
        if (workCallback != null)
        {
            // All four copies share this reference, so the callback's elapsed time covers the gap
            // since whichever copy ran last, even after the selector switches tiers.
            DelayedTimedWorkAction.TimeReference timeReference = new DelayedTimedWorkAction.TimeReference();
            DelayedTimedWorkAction step1 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            DelayedTimedWorkAction step2 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            DelayedTimedWorkAction step3 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            DelayedTimedWorkAction step4 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            // For example, a squared distance of 5000 is at least 3600 but under 8100, so only the
            // step-2 copy stays enabled. Anything from 32400 up selects step 4.
            DelayedWorkAction stepSelector = new DelayedWorkAction(target, () =>
            {
                if (target != null && trackedGameObject != null)
                {
                    float squareDistance = (trackedGameObject.transform.position - target.transform.position).sqrMagnitude;
                    if (squareDistance < Step1SquareDistance)
                    {
                        step1.Enabled = true;
                        step2.Enabled = false;
                        step3.Enabled = false;
                        step4.Enabled = false;
                    }
                    else if (squareDistance < Step2SquareDistance)
                    {
                        step1.Enabled = false;
                        step2.Enabled = true;
                        step3.Enabled = false;
                        step4.Enabled = false;
                    }
                    else if (squareDistance < Step3SquareDistance)
                    {
                        step1.Enabled = false;
                        step2.Enabled = false;
                        step3.Enabled = true;
                        step4.Enabled = false;
                    }
                    else
                    {
                        step1.Enabled = false;
                        step2.Enabled = false;
                        step3.Enabled = false;
                        step4.Enabled = true;
                    }
                }
            }, null);
            // Until the selector's first run, the full-rate step-1 copy is the active one.
            step1.Enabled = true;
            step2.Enabled = false;
            step3.Enabled = false;
            step4.Enabled = false;
            AddRepeated(step1, 1);
            AddRepeated(step2, 2);
            AddRepeated(step3, 4);
            AddRepeated(step4, 10);
            AddRepeated(stepSelector, 300);
        }
    }

    /// <summary>
    /// Linear search by step value; returns null for a non-positive step.
    /// </summary>
    private CyclingWorkList FindOrCreateList(int step)
    {
        if (step > 0)
        {
            for (int i = 0; i < _steppedCyclingWork.Count; i++)
            {
                CyclingWorkList existing = _steppedCyclingWork[i];
                if (existing.Step == step)
                {
                    return existing;
                }
            }
            CyclingWorkList created = new CyclingWorkList(step);
            _steppedCyclingWork.Add(created);
            return created;
        }
        return null;
    }

    /// <summary>
    /// Runs one action at most. An action whose target is null or destroyed is dropped, a disabled
    /// one goes to the back of the queue to be tried later, and an enabled one runs once and is
    /// discarded.
    /// </summary>
    private void ExecuteNextSingleWorkAction()
    {
        if (_singleWork.Count > 0)
        {
            DelayedWorkAction work = _singleWork.Dequeue();
            if (work.TargetObject != null)
            {
                if (work.Enabled)
                {
                    work.DoWork();
                }
                else
                {
                    _singleWork.Enqueue(work);
                }
            }
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
        for (int i = 0; i < ActionsPerFrame; i++)
        {
            ExecuteNextSingleWorkAction();
        }
        _repeatedWork.Update(20f);
        for (int i = 0; i < _steppedCyclingWork.Count; i++)
        {
            CyclingWorkList list = _steppedCyclingWork[i];
            float amount;
            // Step-1 lists run every action every frame. Other lists get WorkCount*0.75/Step: 8
            // actions at step 4 add 1.5 per frame, so they run 1, then 2, then 1 per frame, and
            // all 8 pass in about 5.3 frames.
            if (list.Step == 1)
            {
                amount = list.WorkCount;
            }
            else
            {
                amount = list.WorkCount * _workScalar / list.Step;
            }
            list.Update(amount);
        }
    }

    /// <summary>
    /// Round-robin list that runs a fractional number of actions per call, carrying the remainder
    /// over to the next call.
    /// </summary>
    public class CyclingWorkList
    {
        /// <summary>
        /// Index of the next action to run; it persists between Update calls.
        /// </summary>
        private int _currentPosition;
        private float _toUpdate;
        private List<DelayedWorkAction> _work = new List<DelayedWorkAction>();

        public CyclingWorkList(int step = 1)
        {
            Step = step;
        }

        public int WorkCount
        {
            get { return _work.Count; }
        }

        public int Step { get; private set; }

        public void Add(DelayedWorkAction work)
        {
            if (work != null)
            {
                _work.Add(work);
            }
        }

        /// <summary>
        /// Only the fractional part of the surplus carries over. For example, with _toUpdate at 20
        /// and 5 actions, 5 run and the other 15 are discarded. A removal also uses one of the
        /// call's iterations.
        /// </summary>
        public void Update(float howManyExtra)
        {
            _toUpdate += howManyExtra;
            if (_toUpdate < 1f)
            {
                return;
            }
            int wholeCount = (int)_toUpdate;
            _toUpdate -= wholeCount;
            int count = Math.Min(wholeCount, _work.Count);
            // The list may have shrunk since the last call, leaving the stored position out of
            // range.
            if (_currentPosition >= _work.Count || _currentPosition < 0)
            {
                _currentPosition = 0;
            }
            for (int i = 0; i < count; i++)
            {
                DelayedWorkAction work = _work[_currentPosition];
                if (work.ValidTargetObject)
                {
                    try
                    {
                        // A disabled, inactive or validator-rejected action is skipped but kept,
                        // and the position still advances.
                        if (work.IsValid)
                        {
                            work.DoWork();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        work.InvalidateTargetObject();
                    }
                    _currentPosition++;
                }
                else
                {
                    // Removal shifts the next action into this index, so the position is not
                    // advanced.
                    _work.RemoveAt(_currentPosition);
                }
                if (_currentPosition >= _work.Count)
                {
                    _currentPosition = 0;
                }
            }
        }
    }
}
