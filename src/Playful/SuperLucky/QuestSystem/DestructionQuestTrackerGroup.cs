/*
 * Marker component; DestructionQuestTracker expands it into its children.
 */
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	public class DestructionQuestTrackerGroup : MonoBehaviour {
	}
}
