/*
 * Keeps global named stage counters and lets components react when a counter's number changes.
 * StageCounter holds one shared instance per name, matched case-insensitively.
 * SetDirtyOnStageChange remembers the last number it saw and raises Dirty when that number
 * changes. DoThingOnStageChange polls it each Update, clears Dirty and calls the overridable
 * DoThing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageCounter
{
    public int Number;

    /// <summary>
    /// A name seen for the first time gets a new counter with Number 0.
    /// </summary>
    public static StageCounter GetOrCreate(string name)
    {
        StageCounter res;
        if (!_stageInfoByName.TryGetValue(name, out res))
        {
            res = new StageCounter();
            _stageInfoByName.Add(name, res);
        }
        return res;
    }
    public static int GetStageNumber(string name)
    {
        return GetOrCreate(name).Number;
    }
    public static void SetStageNumber(string name, int value)
    {
        GetOrCreate(name).Number = value;
    }

    private static Dictionary<string, StageCounter> _stageInfoByName = new Dictionary<string, StageCounter>(StringComparer.OrdinalIgnoreCase);
}

public class SetDirtyOnStageChange
{
    public bool Dirty { get; set; }
    public string StageName { get; private set; }
    public int StageNumber
    {
        get { return _stageCounter.Number; }
    }

    private StageCounter _stageCounter;
    /// <summary>
    /// Starts at 0, so a counter already at, say, 2 reports a change on the first check, which sets
    /// this to 2.
    /// </summary>
    private int _lastStage;

    public SetDirtyOnStageChange(string stageName)
    {
        _stageCounter = StageCounter.GetOrCreate(stageName);
    }

    public bool CheckForStageChange()
    {
        if (_lastStage != _stageCounter.Number)
        {
            _lastStage = _stageCounter.Number;
            Dirty = true;
        }
        // Dirty stays true until the caller resets it, even when the number has not changed again.
        return Dirty;
    }
}

public class DoThingOnStageChange : MonoBehaviour
{
    public string StageName
    {
        get { return _stageName; }
        set
        {
            // A new name gets a fresh tracker, so DoThing also runs on the next Update if the new
            // counter is not 0.
            if (_stageName != value)
            {
                _stageName = value;
                _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
            }
        }
    }
    public int StageNumber
    {
        get { return _setDirtyOnStageChange.StageNumber; }
    }

    [SerializeField]
    private string _stageName;
    private SetDirtyOnStageChange _setDirtyOnStageChange;

    protected virtual void Start()
    {
        _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
    }

    protected virtual void Update()
    {
        if (_setDirtyOnStageChange == null)
        {
            _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
        }
        // Because Dirty is cleared before DoThing, DoThing runs at most once per Update, however
        // many times the number changed in between.
        if (_setDirtyOnStageChange.CheckForStageChange())
        {
            _setDirtyOnStageChange.Dirty = false;
            DoThing();
        }
    }

    public virtual void DoThing()
    {
    }
}
