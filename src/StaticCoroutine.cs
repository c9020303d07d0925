using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines and delayed actions for code that has no MonoBehaviour of its own, or whose object
/// may go away before the work is done. The runner lives on a hidden object that survives scene loads.
/// </summary>
public class StaticCoroutine : MonoBehaviour
{
    static StaticCoroutine _runner;

    static StaticCoroutine Runner
    {
        get
        {
            if (_runner == null)
            {
                var go = new GameObject("_StaticCoroutine");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<StaticCoroutine>();
            }
            return _runner;
        }
    }

    public static Coroutine Do(IEnumerator routine)
    {
        return Runner.StartCoroutine(routine);
    }

    /// <summary>
    /// Calls the action after the delay in scaled game time.
    /// </summary>
    public static Coroutine Do(Action action, float delay)
    {
        return Runner.StartCoroutine(After(new WaitForSeconds(delay), action));
    }

    /// <summary>
    /// Calls the action after the delay in real time, so a paused time scale does not hold it.
    /// </summary>
    public static Coroutine DoInRealtime(Action action, float delay)
    {
        return Runner.StartCoroutine(After(new WaitForSecondsRealtime(delay), action));
    }

    public static Coroutine DoAtEndOfFrame(Action action)
    {
        return Runner.StartCoroutine(After(new WaitForEndOfFrame(), action));
    }

    public static void Cancel(Coroutine routine)
    {
        if (routine != null && _runner != null)
        {
            _runner.StopCoroutine(routine);
        }
    }

    static IEnumerator After(object wait, Action action)
    {
        yield return wait;
        action();
    }
}
