/*
 * Holds the display data for one level: a name, a text for the primary collectable total, and
 * named unique collectables, each tied to a GameObject. RefreshUI reads _levelProgress, writes the
 * maximum collected primary count into the text, and activates each target only if its named item
 * has been collected.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Playful.Unity;

public class UILevelInfo : MonoBehaviour
{
	[Serializable]
	public class UniqueCollectable
	{
		public string Name;
		public GameObject Target = null;
	}

	public string LevelName = null;
	public ShadowText TotalPrimaryText = null;

	public List<UniqueCollectable> UniqueCollectables = new List<UniqueCollectable>();

	LevelProgressionRecord _levelProgress = null;

	private void Start()
	{
		throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
	}
	
	private void RefreshUI()
	{
		TotalPrimaryText.SetText(_levelProgress.MaximumCollectedPrimary.ToString());

		for (int i = 0; i < UniqueCollectables.Count; i++)
		{
			UniqueCollectable uniqueCollectable = UniqueCollectables[i];

			uniqueCollectable.Target.SetActive(_levelProgress.HasCollectedItem(uniqueCollectable.Name));
		}
	}
}
