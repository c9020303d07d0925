/*
 * Sends one global CompleteLevelEvent the first time a PlayerTriggerEvent reaches this object;
 * LevelEnded latches, so later triggers send nothing.
 */
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;
using UnityEngine;

class CompleteLevelOnPlayerEnter : MonoBehaviour
{
	public bool LevelEnded
	{
		get; private set;
	}

    private void OnPlayerTrigger(PlayerTriggerEvent e)
    {
        if (!LevelEnded)
        {
            LevelEnded = true;
            GlobalEvents.Node.SendEvent(new CompleteLevelEvent());
        }
    }

    void Start()
    {
        this.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger);
    }
}
