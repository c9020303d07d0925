using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using UnityEngine.Events;

namespace Playful.SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// A companion NPC of the player. On start it joins the player's PlayerCompanionManager, which
    /// hands it an anchor; the NPC targets its anchor, so its chasing controller follows it. Sent to
    /// a target (PlayerCompanionGoToEvent) it targets that instead; a collectable target is collected
    /// by its touch, which tells it so, and it returns to its anchor.
    /// </summary>
    public class CompanionElement : NPCModifier
    {
        public bool UsesReticle;
        public bool NeedsReticleStateUpdates;
        public UnityEvent OnJoinedPlayer = new UnityEvent();

        [HideInInspector]
        public AimReticleState ReticleState;

        private GameObject _companionAnchor;

        public GameObject CompanionAnchor
        {
            get { return _companionAnchor; }
            set
            {
                _companionAnchor = value;
                if (NPC != null)
                    NPC.Target = value != gameObject ? value : null;
            }
        }

        private void Start()
        {
            PlayerController player = PlayerController.Instance;
            if (player != null && player.CompanionManager != null)
                player.CompanionManager.AddCompanion(this);
            if (player != null)
                player.Events.RegisterEventHandler<PlayerCompanionGoToEvent>(OnGoTo);
            Events.RegisterEventHandler<PlayerCompanionCollectionCompletedEvent>(OnCollectionCompleted);
        }

        private void OnGoTo(PlayerCompanionGoToEvent e)
        {
            NPC.Target = e.Target.gameObject;
        }

        private void OnCollectionCompleted(PlayerCompanionCollectionCompletedEvent e)
        {
            NPC.Target = _companionAnchor;
        }

        private void OnDestroy()
        {
            PlayerController player = PlayerController.Instance;
            if (player != null && player.CompanionManager != null)
                player.CompanionManager.RemoveCompanion(this);
            if (player != null)
                player.Events.RemoveEventHandler<PlayerCompanionGoToEvent>(OnGoTo);
        }
    }
}
