/*
 * Lends anchors to companions in first-in, first-out order. AddCompanion takes the front anchor,
 * turns on the player's alternate action and shares the player's reticle state with companions
 * that ask for it. RemoveCompanion returns the anchor to the back of the list and points the
 * companion's anchor at itself. An add is silently ignored when the companion limit is reached or
 * no anchor is free.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// Hands out anchors in first-in, first-out order; each active companion owns exactly one
    /// anchor until it is removed. While a companion is active, the player's aimed action is its.
    /// </summary>
    public class PlayerCompanionManager : MonoBehaviour
    {
        public int MaxCompanions;
        [TooltipAttribute("There need to be at least MaxCompanion anchors assigned in inspector")]
        public List<GameObject> CompanionAnchorList = new List<GameObject>();

        private List<CompanionElement> _activeCompanions = new List<CompanionElement>();

        public bool DoesCompanionNeedReticle()
        {
            for (int i = 0; i < _activeCompanions.Count; i++)
            {
                if (_activeCompanions[i].UsesReticle)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddCompanion(CompanionElement companion)
        {
            // No duplicate check: adding the same companion twice would give it a second anchor.
            if (_activeCompanions.Count < MaxCompanions && CompanionAnchorList.Count != 0)
            {
                GameObject anchor = CompanionAnchorList[0];
                CompanionAnchorList.RemoveAt(0);
                companion.CompanionAnchor = anchor;
                _activeCompanions.Add(companion);
                PlayerController.Instance.PerformAlternateAction = true;
                if (companion.NeedsReticleStateUpdates)
                {
                    companion.ReticleState = PlayerController.Instance.ReticleState;
                }
                if (companion.gameObject.GetComponent<CompanionElement>().OnJoinedPlayer != null)
                {
                    companion.OnJoinedPlayer.Invoke();
                }
            }
        }

        public void RemoveCompanion(CompanionElement companion)
        {
            if (_activeCompanions.Remove(companion))
            {
                // Returned anchors go to the back, so reuse cycles through the list.
                CompanionAnchorList.Add(companion.CompanionAnchor);
                // The alternate action stays on while any companion remains.
                PlayerController.Instance.PerformAlternateAction = _activeCompanions.Count > 0;
                companion.CompanionAnchor = companion.gameObject;
            }
        }
    }
}
