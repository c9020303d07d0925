using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.Unity.Events;

namespace Playful.SuperLucky.DialogueSystemV2
{
	/// <summary>
	/// One entry of a dialogue stack: a line term that is valid while all its requirements are
	/// complete, the reactions run when it starts and the voice-over event played with it.
	/// </summary>
	[System.Serializable]
	public class ConditionalDialogueLine
	{
		[DialogueLine]
		public string Line;
		public List<GameProgressRequirement> Requirements = new List<GameProgressRequirement>();
		public SharedTriggerableReaction[] OnLineStart = new SharedTriggerableReaction[0];
		public string AudioEventName;
	}
}
