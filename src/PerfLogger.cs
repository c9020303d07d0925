using UnityEngine;

/// <summary>
/// Logs the frame rate and memory use at a fixed real-time interval while logging is not paused
/// (the game pauses it during level loads).
/// </summary>
public class PerfLogger : MonoBehaviour
{
    public float LogInterval = 10f;

    bool _paused;
    int _frames;
    float _elapsed;

    public void PauseLogging(bool pause)
    {
        _paused = pause;
        _frames = 0;
        _elapsed = 0f;
    }

    void Update()
    {
        if (_paused)
        {
            return;
        }
        _frames++;
        _elapsed += Time.unscaledDeltaTime;
        if (_elapsed >= LogInterval)
        {
            EventLog.Info("Perf: {0:0.0} fps, {1} KB managed", _frames / _elapsed, System.GC.GetTotalMemory(false) / 1024);
            _frames = 0;
            _elapsed = 0f;
        }
    }
}
