using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A utility for generic recording of data over time.
/// 
/// Also provided are helper functions to get the highest and lowest values recorded during
/// the last few frames.
/// 
/// This is useful in preventing headaches when dealing with OnCollision* and OnTrigger* events coming in batch,
/// and expecting the owning object or other objects to receive "answers" during the Update() cycle
/// </summary>
public class ValueStats<T> where T : System.IComparable<T>
{
    /// <summary>
    /// The private class maintaining the stats.
    /// </summary>
    private class Stat
    {
        public T Value;
        public float TimeOfValue;
        public Stat(T value)
        {
            this.Value = value;
            this.TimeOfValue = Time.time;
        }

        /// <summary>
        /// Gets whether the value is a valid statistic for taking into account.
        /// </summary>
        public bool IsValid
        {
            // Slots made at Time.time 0 (the very first frame) count as invalid right away, so the
            // default values filled in at startup in the first frame never show up as data.
            get { return TimeOfValue > 0; }
        }
    }

    /// <summary>
    /// Maximum amount of stats to keep at one time.
    /// </summary>
    public const int MaxStatsToKeep = 10;

    /// <summary>
    /// Duration to keep stats around before assuming they're stale.
    /// </summary>
    public const float DurationToKeepStats = 0.2f;

    private Stat[] _stats;
    /// <summary>
    /// Starts at -1 so the first TrackStat writes slot 0.
    /// </summary>
    private int _topStatIndex = -1;

    /// <summary>
    /// Instantiates a new set of value stats.
    /// </summary>
    public ValueStats()
    {
        // Every slot is filled up front, so later code never meets a null Stat.
        _stats = new Stat[MaxStatsToKeep];
        for (int i = 0; i < _stats.Length; i++)
        {
            _stats[i] = new Stat(default(T));
        }
    }

    /// <summary>
    /// Gets an enumerable of all of the stats currently stored.
    /// </summary>
    public IEnumerable<T> Stats
    {
        get
        {
            for (int i = 0; i < _stats.Length; i++)
            {
                var stat = _stats[i];
                if (stat.IsValid)
                {
                    yield return stat.Value;
                }
            }
        }
    }

    /// <summary>
    /// Makes all old stats stale.
    /// </summary>
    public void ClearStaleStats()
    {
        for (int i = _stats.Length - 1; i >= 0; i--)
        {
            // Values older than 0.2 s are marked stale; a stale slot stays stale until TrackStat
            // writes it again.
            if (_stats[i].TimeOfValue < Time.time - DurationToKeepStats)
            {
                _stats[i].TimeOfValue = -1;
            }
        }
    }

    /// <summary>
    /// Returns the highest stat that has recorded within the duration set for valid stats.
    /// </summary>
    /// <param name="value">The highest value that is still valid.</param>
    public bool GetHighestStat(out T value)
    {
        ClearStaleStats();
        bool found = false;
        T highestStat = default(T);
        for (int i = 0; i < _stats.Length; i++)
        {
            var stat = _stats[i];
            if (!stat.IsValid)
                continue;

            // The first valid value starts the running best, so default(T) never wins just by
            // being the start value.
            if (!found || stat.Value.CompareTo(highestStat) > 0)
            {
                found = true;
                highestStat = stat.Value;
            }
        }

        if (found)
        {
            value = highestStat;
            return true;
        }

        value = default(T);
        return false;
    }

    /// <summary>
    /// Returns the lowest stat that has recorded within the duration set for valid stats.
    /// </summary>
    /// <param name="value">The lowest value that is still valid.</param>
    public bool GetLowestStat(out T value)
    {
        ClearStaleStats();
        bool found = false;
        T lowestStat = default(T);
        for (int i = 0; i < _stats.Length; i++)
        {
            var stat = _stats[i];
            if (!stat.IsValid)
                continue;

            if (!found || stat.Value.CompareTo(lowestStat) < 0)
            {
                found = true;
                lowestStat = stat.Value;
            }
        }

        if (found)
        {
            value = lowestStat;
            return true;
        }

        value = default(T);
        return false;
    }

    /// <summary>
    /// Records into a circular array 
    /// </summary>
    public void TrackStat(T value)
    {
        // For value types this is always false; only null references are skipped.
        if(value == null)
            return;
        
        // After 10 values the oldest slot is overwritten, so at most the last 10 values that are
        // also less than 0.2 s old count.
        if (++_topStatIndex >= _stats.Length)
        {
            _topStatIndex = 0;
        }

        var topStat = _stats[_topStatIndex];
        topStat.Value = value;
        topStat.TimeOfValue = Time.time;
    }
}
