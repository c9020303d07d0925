using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Npc;
using UnityEngine;

namespace Playful.SuperLucky.DialogueSystem
{
	/// <summary>
	/// The characters that speak in dialogue, by index: each with its name term and a portrait for
	/// each emotion. Portraits are held while at least one speaker has asked for them.
	/// </summary>
	[CreateAssetMenu(menuName = "Playful/DialogueActorRegistry")]
	public class DialogueActorRegistry : ScriptableObject
	{
		[System.Serializable]
		public class EmotionPortrait
		{
			public VoiceProfile.Emotion Emotion;
			public Sprite Portrait;
		}

		[System.Serializable]
		public class DialogueActor
		{
			public string NameTerm;
			public List<EmotionPortrait> Portraits = new List<EmotionPortrait>();

			[System.NonSerialized]
			private HashSet<object> _portraitRequests = new HashSet<object>();

			public bool IsPortraitLoaded => _portraitRequests.Count > 0;

			public void RequestPortraitLoad(object requester)
			{
				_portraitRequests.Add(requester);
			}

			public void ReleasePortraitLoadRequest(object requester)
			{
				_portraitRequests.Remove(requester);
			}

			/// <summary>
			/// The portrait of the emotion, else the Neutral one; null while no one has asked for the
			/// portraits.
			/// </summary>
			public Sprite GetPortrait(VoiceProfile.Emotion emotion)
			{
				if (!IsPortraitLoaded)
				{
					return null;
				}

				Sprite neutral = null;
				foreach (EmotionPortrait portrait in Portraits)
				{
					if (portrait.Emotion == emotion)
					{
						return portrait.Portrait;
					}

					if (portrait.Emotion == VoiceProfile.Emotion.Neutral)
					{
						neutral = portrait.Portrait;
					}
				}

				return neutral;
			}
		}

		[SerializeField] private List<DialogueActor> _actors = new List<DialogueActor>();

		/// <summary>
		/// Null for an index outside the registry, such as the -1 of a speaker with no actor.
		/// </summary>
		public DialogueActor GetActorByIndex(int index)
		{
			return index >= 0 && index < _actors.Count ? _actors[index] : null;
		}
	}
}
