/*
 * Makes child renderers blink and, unless ManualFlash is set, destroys the object after
 * TotalDuration. Update waits InitialSolidDuration, then each time _nextFlash passes starts a
 * coroutine hiding all renderers for OffDuration, switching to FastFlashInterval once fewer than
 * FastDuration seconds remain. With defaults: solid until 3 s, a blink every 0.5 s until 4 s, then
 * every 0.25 s until destruction at 6 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlashRenderersThenDestroySelf : MonoBehaviour
{
	public float SlowFlashInterval = 0.5f;
	public float FastFlashInterval = 0.25f;
	public float OffDuration = 0.1f;
	public float InitialSolidDuration = 3f;
	public float TotalDuration = 6f;
	public float FastDuration = 2f;
	private float _nextFlash;
	private float _spawnTime;
	private List<Renderer> _renderers;
	private bool _state = true;
	private bool _started;
	[Tooltip("If set, this will only flash when DoFlash is called externally, and it will not destroy itself.")]
	public bool ManualFlash;
	private void Start()
	{
		// Guarded so DoFlash can run this setup before Unity calls Start, without repeating it.
		if (!_started)
		{
			_started = true;
			_nextFlash = Time.time + SlowFlashInterval;
			_spawnTime = Time.time;
			_renderers = HelperFunctions.FindComponentsInChildren<Renderer>(this);
			if (!ManualFlash)
			{
				Object.Destroy(base.gameObject, TotalDuration);
			}
		}
	}

	private IEnumerator FlashRenderers()
	{
		for (int i = 0; i < _renderers.Count; i++)
		{
			Renderer renderer = _renderers[i];
			if (renderer != null)
			{
				renderer.enabled = false;
			}
		}
		yield return new WaitForSeconds(OffDuration);
		for (int j = 0; j < _renderers.Count; j++)
		{
			Renderer renderer = _renderers[j];
			if (renderer != null)
			{
				renderer.enabled = true;
			}
		}
	}

	public void DoFlash()
	{
		Start();
		StartCoroutine(FlashRenderers());
	}

	private void Update()
	{
		if (!ManualFlash && !(Time.time < _spawnTime + InitialSolidDuration) && Time.time > _nextFlash)
		{
			float flashInterval = ((Time.time > _spawnTime + TotalDuration - FastDuration) ? FastFlashInterval : SlowFlashInterval);
			_nextFlash = Time.time + flashInterval;
			_state = !_state;
			StartCoroutine(FlashRenderers());
		}
	}
}
