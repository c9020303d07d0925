/*
 * Shows normal-mode scores and a high-score celebration. Refresh writes HighScore and CurrentScore
 * into their texts, skipping any that is unassigned. Start hides the notification so that
 * HighScoreRoutine can reveal it with a sound, a springy spawn animation and an optional particle
 * effect, then wait one second.
 */
using UnityEngine;
using System.Collections;

using TMPro;

using Playful.Events;
using Playful.Unity.Audio;

public class UINormalModeContent : Element
{
	/// <summary>
	/// Payload carrying only a selected flag; nothing in this class sends or handles it.
	/// </summary>
	public class NormalButtonSelectedEvent
	{
		public bool Selected { get; private set; }
		
		public NormalButtonSelectedEvent(bool selected)
		{
			Selected = selected;
		}
	}
	
	public int HighScore = 0;
	public int CurrentScore = 0;
	public TextMeshPro HighScoreText = null;
	public TextMeshPro LastScoreText = null;
	public GameObject HighScoreNotification = null;
	public Transform HighScoreEffectRoot = null;
	public string HighScoreEffect = "HighScoreEffect";
	
	private string FormatScore(int score)
	{
		return score.ToString();
	}
	
	public IEnumerator HighScoreRoutine()
	{
		// Without a notification the routine ends at once, so a caller that yields on it gets no
		// delay.
		if (HighScoreNotification == null)
		{
			yield break;
		}
		
		HighScoreNotification.SetActive(true);
		
		// Play sound
		PlayfulAudio.PostEvent("UI_Mode_Normal_High_Score");
		
		// Show notification
		AnimationBloop.DoBloop(HighScoreNotification, AnimationBloop.BloopMode.SpawnSpringy);
		
		// Particle
		if (HighScoreEffectRoot != null)
		{
			EffectUtil.PlayEffect(HighScoreEffectRoot, HighScoreEffect);
		}

		yield return new WaitForSeconds(1.0f);
	}
	
	public void Refresh()
	{
		if (HighScoreText != null)
		{
			HighScoreText.text = FormatScore(HighScore);
		}
		
		if (LastScoreText != null)
		{
			LastScoreText.text = FormatScore(CurrentScore);
		}
	}
	
	private void Start()
	{
		if (HighScoreNotification != null)
		{
			HighScoreNotification.SetActive(false);
		}
	}
}
