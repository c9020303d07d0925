using UnityEngine;

/// <summary>
/// The game's event log: timestamped information lines about what the game is doing (loads, start-up steps).
/// </summary>
public static class EventLog
{
    public static void Info(string message)
    {
        Debug.Log(string.Format("[{0:0.00}] {1}", Time.realtimeSinceStartup, message));
    }

    public static void Info(string format, params object[] args)
    {
        Info(string.Format(format, args));
    }
}
