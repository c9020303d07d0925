/*
 * Fades a renderer out and then deactivates its GameObject, restarting the whole sequence on every
 * enable. OnEnable cancels any running tween and coroutine, releases instanced materials and
 * restores the original shared material before starting FadeRoutine, so a reused object begins
 * solid again. FadeRoutine waits a random delay, swaps in FadeMaterial and tweens the instanced
 * materials' color from FadeFrom to FadeTo.
 */
using System.Collections;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.VFX;
using Playful.Unity.Audio;
using UnityEngine;

public class FadeOutAndDisable : MonoBehaviour
{
	public RangeValue FadeDelay = new RangeValue(3, 4);
	public float FadeDuration = 0.35f;
	public Color FadeFrom = Color.white;
	public Color FadeTo = new Color(1, 1, 1, 0);
	public Material FadeMaterial;
	public Renderer Renderer;
	private Material _defaultMaterial;
	private GenericTween.TweenInstance _tween;
	private Material _mat;
	private bool _initialzied;
	private MaterialInstanceController _tracker;
	/// <summary>
	/// Runs its body once; the cached original material is what OnEnable restores each time.
	/// </summary>
	private void Initialize()
	{
		if (_initialzied)
		{
			return;
		}
		_initialzied = true;
		if (Renderer == null)
		{
			Renderer = GetComponentInChildren<Renderer>();
		}
		if (Renderer != null)
		{
			_defaultMaterial = Renderer.sharedMaterial;
			_tracker = MaterialInstanceController.EnsureController(Renderer, FadeMaterial);
		}
	}

	private void FadeCallback(float ratio)
	{
		if (_tracker == null)
		{
			return;
		}
		Material[] materials = _tracker.RequestInstancedMaterials(this);
		if (materials == null)
		{
			return;
		}
		for (int i = 0; i < materials.Length; i++)
		{
			// With the default colors, ratio 0.5 yields white at alpha 0.5.
			materials[i].color = Color.Lerp(FadeFrom, FadeTo, ratio);
		}
	}

	private IEnumerator FadeRoutine()
	{
		yield return new WaitForSeconds(FadeDelay.RandomInRange);
		Renderer.material = FadeMaterial;
		_tween = GenericTween.Create(this, FadeCallback, FadeDuration, false);
		yield return new WaitForSeconds(FadeDuration);
		_tween.IsCanceled = true;
		_tween = null;
		base.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		Initialize();
		if (_tween != null)
		{
			_tween.IsCanceled = true;
			_tween = null;
		}
		StopAllCoroutines();
		if (_tracker != null)
		{
			_tracker.ReleaseInstancedMaterials(this);
		}
		if (Renderer != null)
		{
			Renderer.sharedMaterial = _defaultMaterial;
		}
		StartCoroutine(FadeRoutine());
	}
}
