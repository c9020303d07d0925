using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Replaces the sound the game plays for an event on this object, as EffectOverride does for effects.
/// </summary>
public class SoundOverride : MonoBehaviour
{
	[Serializable]
	public class SoundOverridePair
	{
		public SoundEventType Type;
		public string Sound;
	}

	/// <summary>
	/// The sound plays on this object rather than where the event came from.
	/// </summary>
	public bool PlaySoundOnTarget;

	public List<SoundOverridePair> Overrides = new List<SoundOverridePair>();
	private Dictionary<SoundEventType, string> _overrides;

	/// <summary>
	/// The object's override for the event, else currentSound.
	/// </summary>
	public static string GetSound(GameObject go, SoundEventType type, string currentSound)
	{
		SoundOverride so = go.GetComponent<SoundOverride>();
		string value;
		if (so != null && so.Lookup().TryGetValue(type, out value))
		{
			currentSound = value;
		}
		return currentSound;
	}

	public void AddOverride(SoundEventType type, string sound)
	{
		int index = Overrides.FindIndex(a => a.Type == type);
		if (index >= 0)
		{
			Overrides[index].Sound = sound;
		}
		else
		{
			Overrides.Add(new SoundOverridePair() { Type = type, Sound = sound });
		}
		Lookup()[type] = sound;
	}

	// Built from the list on first use; a type listed twice takes the later entry.
	private Dictionary<SoundEventType, string> Lookup()
	{
		if (_overrides == null)
		{
			_overrides = new Dictionary<SoundEventType, string>();
			for (int i = 0; i < Overrides.Count; i++)
			{
				_overrides[Overrides[i].Type] = Overrides[i].Sound;
			}
		}
		return _overrides;
	}
}
