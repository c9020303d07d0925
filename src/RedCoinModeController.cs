using UnityEngine;

/// <summary>
/// The red coin mode: levels are replayed for their red coins, so checkpoints do not carry a level's
/// state forward the way they do in the normal mode.
/// </summary>
public class RedCoinModeController : GameModeController
{
    /// <summary>
    /// Drops every remembered object state from the checkpoint, so a reload through a teleporter
    /// keeps only the checkpoint position and the level's objects start over.
    /// </summary>
    public void HACKCheckpointFilter()
    {
        CheckpointManager.FilterResettables(id => false);
    }
}
