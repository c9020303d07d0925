/*
 * Fires a list of shared triggerable reactions once when a Timeline clip first plays. The clip
 * asset keeps a template behaviour whose reaction list can be replaced. Each playable is built
 * from that template, and its reactions are initialized with the owner and graph before the
 * behaviour calls React(true) on them during its first play-mode frame.
 */
namespace Playful.SuperLucky.Timeline;

using System;
using System.Collections.Generic;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.Collections;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class SharedTriggerableClip : PlayableAsset
{
	[ReadOnly]
	public ExposedReference<GameObject> OldSharedTriggerableOwner;
	[SerializeField]
	private SharedTriggerableBehaviour _template;

	public void SetReactions(List<SharedTriggerableReaction> reactions)
	{
		// Replaces the whole template with a new list holding the given reactions, so any earlier
		// template reactions are dropped.
		_template = new SharedTriggerableBehaviour
		{
			ReactionList = new List<SharedTriggerableReaction>()
		};
		_template.ReactionList.AddRange(reactions);
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<SharedTriggerableBehaviour>.Create(graph, _template);
		var b = playable.GetBehaviour();
		if (b != null && b.ReactionList != null)
		{
			// Every reaction must be initialized with the owner and graph before playback can call
			// React on it.
			for (var i = 0; i < b.ReactionList.Count; i++)
			{
				b.ReactionList[i].InitializeWithGraph(owner, graph);
			}
		}

		return playable;
	}
}

[Serializable]
public class SharedTriggerableBehaviour : PlayableBehaviour
{
	/// <summary>
	/// A new behaviour starts with one default reaction, so the list is not empty before
	/// SetReactions is called.
	/// </summary>
	public List<SharedTriggerableReaction> ReactionList = new() { new SharedTriggerableReaction() };
	private bool _triggeredAlready;

	/// <inheritdoc />
	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		base.ProcessFrame(playable, info, playerData);
		if (_triggeredAlready)
		{
			return;
		}

		// Frames processed outside play mode return before the flag is set, so editor previews
		// never fire reactions or use up the single trigger.
		if (!Application.isPlaying)
		{
			return;
		}

		if (ReactionList != null)
		{
			for (var i = 0; i < ReactionList.Count; i++)
			{
				ReactionList[i].React(true);
			}
		}

		// The flag stays set for the lifetime of this behaviour, so scrubbing back or replaying
		// over the clip does not fire the reactions again.
		_triggeredAlready = true;
	}
}
