using UnityEngine;

/// <summary>
/// A way of playing the game (the normal mode, time trials, red coins ...). Each mode registers itself
/// with Game under its ID when it wakes; Game enters and leaves the active one and tells it when levels
/// start and finish.
/// </summary>
public class GameModeController : MonoBehaviour
{
    public string ID = "normal";

    [Tooltip("Audio event posted when a level has loaded in this mode")]
    public string LevelLoadedAudioEvent;

    [Tooltip("Whether the player loses a life on death in this mode")]
    public bool LoseLifeOnPlayerDeath = true;

    protected virtual void Awake()
    {
        Game.Instance.RegisterMode(this);
    }

    public virtual void OnModeEnter()
    {
    }

    public virtual void OnModeLeave()
    {
    }

    public virtual void OnLevelStart()
    {
    }

    public virtual void OnSceneComplete()
    {
    }

    public virtual bool CanLoseLifeOnPlayerDeath()
    {
        return LoseLifeOnPlayerDeath;
    }

    /// <summary>
    /// Whether finishing a level may lead on to the next one in this mode.
    /// </summary>
    public virtual bool CanContinueToNextLevel()
    {
        return true;
    }

    /// <summary>
    /// False (the normal mode) sends the player back to the checkpoint scene on death; true
    /// reloads the active level instead.
    /// </summary>
    public virtual bool RestartLevelOnPlayerDeath()
    {
        return false;
    }
}
