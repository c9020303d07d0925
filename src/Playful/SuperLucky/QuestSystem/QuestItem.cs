/*
 * Empty asset; its name becomes QuestItemAttachment's tag.
 */
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	[CreateAssetMenu]
	public class QuestItem : ScriptableObject {
	}
}
