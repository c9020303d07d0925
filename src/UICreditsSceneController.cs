/*
 * Runs the credits for Duration, or the movie's length when a movie is set, and shows the
 * remaining time. When time runs out, Action4 is pressed or Escape is pressed, it fades out if a
 * camera motor exists and loads the next level. _doingTheThing makes that transition start only
 * once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;

public class UICreditsSceneController : MonoBehaviour
{
	public float Duration = 20f;

	public float SpeedUpMultiplier = 2f;

	public TextMeshPro TimeRemainingText;

	private float _startTime;

	private bool _doingTheThing;

	public bool AllowSpeedup;

	public MovieTexture Movie;

	private void Start()
	{
		this._startTime = Time.time;
		if (this.Movie != null)
		{
			Duration = Movie.duration;
			Movie.Play();
			Movie.loop = false;
		}
	}

	private IEnumerator DoTheThing()
	{
		if (this._doingTheThing)
		{
			yield break;
		}
		this._doingTheThing = true;
		if (CameraMotor.Instance != null)
		{
			yield return GlobalFadeController.RequestFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);
		}
		yield return Game.LoadNextLevelAsync();
	}

	private void Update()
	{
		float timeRemaining = this.Duration - (Time.time - this._startTime);
		if (this.TimeRemainingText != null)
		{
			// Clamped at zero and shown with one decimal place.
			this.TimeRemainingText.text = $"{Mathf.Max(timeRemaining, 0f):0.0}";
		}
		if (this._doingTheThing)
		{
			return;
		}
		if (timeRemaining <= 0f)
		{
			base.StartCoroutine(this.DoTheThing());
		}
		else if (this.AllowSpeedup && GlobalInputManager.IsProgressKeyPressed)
		{
			// Moving the start time back speeds up the countdown: with multiplier 2, each real
			// second removes 3 seconds of remaining time.
			this._startTime -= Time.deltaTime * this.SpeedUpMultiplier;
		}
		else if (GlobalInputManager.Action4.WasPressed || Input.GetKeyDown(KeyCode.Escape))
		{
			base.StartCoroutine(this.DoTheThing());
		}
	}
}
