using UnityEngine;
using TMPro;
using System;

/// <summary>
/// A simple timer that can be used to show a countdown as text in the game world.
/// If you want to use UI elements, try update that code base to make use of this instead.
/// </summary>
public class VisualTimer : MonoBehaviour
{
    /// <summary>
    /// The amount of time remaining in the timer, in seconds.
    /// </summary>
    public float TimeRemaining;

    /// <summary>
    /// The text of the timer remaining in seconds.
    /// </summary>
    public TextMeshPro TimerText;

    /// <summary>
    /// Gets whether the timer is complete.
    /// </summary>
    public bool IsComplete { get { return TimeRemaining <= 0; } }

    /// <summary>
    /// Index of the last number put on screen
    /// </summary>
    private int _lastTime;

    // Name of the effect played while time is running out.
    public string TimeRunningOutEffect = "TimeRunningOut";

    /// <summary>
    /// Once the shown whole seconds drop to this value or lower, the warning effect plays on each
    /// change of the number.
    /// </summary>
    public int TimeRunningOutDuration = 10;
    public bool Paused = false;
    private bool _wasPaused;

    public string UnpauseEffect = "MiniGame_Start_Button";
    
    // Use this for initialization
    void Start()
    {
        // -1 means the first Update always writes the text, even when the value has not changed
        // since Start.
        _lastTime = -1;
        // Start reads TimerText without a null check, unlike Update.
        TimerText.text = Mathf.CeilToInt(TimeRemaining).ToString();
    }

    // Update is called once per frame
    void Update()
    {
        // The unpause effect plays only when Paused goes from true to false, not when the timer
        // first starts.
        if (Paused != _wasPaused)
        {
            _wasPaused = Paused;
            if (Paused == false)
            {
                EffectUtil.PlayEffect(this, UnpauseEffect, false, false);
            }
        }
        
        if (!Paused && TimeRemaining > 0)
        {
            TimeRemaining -= Time.deltaTime;
            // Held at 0 so IsComplete stays true and the display never shows a negative number.
            if (TimeRemaining < 0)
            {
                TimeRemaining = 0;
            }

            if (TimerText != null)
            {
                // Rounding up shows 3 while 2.1 s remain, and 0 only when the time is fully gone.
                int currentTimeInInt = Mathf.CeilToInt(TimeRemaining);
                if (currentTimeInInt != _lastTime)
                {
                    _lastTime = currentTimeInInt;
                    TimerText.text = currentTimeInInt.ToString();
                    if (currentTimeInInt <= TimeRunningOutDuration)
                    {
                        EffectUtil.PlayEffect(this, TimeRunningOutEffect, false, false);
                    }
                }
            }
        }
    }
}
