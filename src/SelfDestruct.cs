using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Audio;
using System;
using UnityEngine;

/// <summary>
/// Base class for a destructable object. At this time, we don't have a per-object object type structure from which to inherit, so if you need a specialized destruct, make a new script with its own logic (or copy this one).
/// </summary>
public class SelfDestruct : MonoBehaviour {
	// Default self destruct effect. You cannot change this once loaded (so don't).
	public string SelfDestructEffect;
	// How long to wait before self destructing
	public float Delay = 0.35f;
	// How long it takes to stop spawning particles. Default is the same time as the decay to ensure the particles all disappear with the mesh
	public float ParticleLifetime = 1.0f;
	// Whether or not this object should actually stop spawning particles after decay. The frozen crate, for example, doesn't logically have the contents stop spawning, since it was frozen mid-explode
	public bool StopSpawningParticles = true;
	// Whether or not to scale away the mesh, otherwise still needs to maintain specific particle (such as a puff cloud) rather than a mesh transition
	public bool ScaleOut = true;
	public float ScaleOutDuration = 0.35f;

	// If we spawn a reward, after death
	[SerializeField]
	private bool _shouldSpawnRewardOnDestruct;
	[SerializeField]
	private GameObject _reward;

	private GoTween _tween;

	/// <summary>
	/// Call this to configure us as a pooled object.
	/// </summary>
	/// <param name="callback"></param>
	public void SetupPooling(Action<GameObject> callback) {
		// Must be called before the object is enabled again, so OnEnable rather than Start runs
		// the sequence.
		IsPooled = true;
		_destroyCallback = callback;
		_resetPooledEnabled = enabled;
	}
	public bool IsPooled { get; private set; }

	void DoScaleOut() {
		// Scheduled calls can outlive the object; a destroyed component compares equal to null.
		if(this == null) {
			return;
		}

		_tween = Go.to(this.transform, ScaleOutDuration, new GoTweenConfig()
			.scale(0.01f));
	}

	/// <summary>
	/// Tell our particle system to stop spawning more particles.
	/// </summary>
	void DoEmitStop() {
		if (this == null) {
			return;
		}

		var particleSystem = GetComponentInChildren<ParticleSystem>();
		if(particleSystem != null) {
			var emissionModule = particleSystem.emission;
			emissionModule.enabled = false;
		}
	}

	/// <summary>
	/// Very simple self destruct: remove yourself. We may want to have more complicated shatters etc. in the future.
	/// </summary>
	void DoDestruct() {
		// Bail if the object is already destroyed
		if(this == null) {
			return;
		}

		// Squish if we have an animator. Originally to squish a breakable crate eith different model variations, but I doubt seriously there will ever be another variation, so you may be able to relocate this logic to the respective prefab
		var animator = GetComponentInChildren<Animator>();
		if(animator != null) {
			animator.SetTrigger("Squish");
		}

		// Play the death effect
		EffectUtil.PlayEffect(this, SelfDestructEffect, false, false);

		// Spawn prize on death, if any
		if(_shouldSpawnRewardOnDestruct && _reward != null) {
			// The reward is turned on the horizontal plane to face the player. A player exactly
			// above gives a zero vector.
			Vector3 toPlayer = (PlayerController.Instance.transform.position - transform.position);
			toPlayer.y = 0;
			Instantiate(_reward, transform.position, Quaternion.LookRotation(toPlayer, Vector3.up));
		}

		Go.removeTween(_tween);
		_tween = null;
		if (_destroyCallback != null) {
			_destroyCallback.Invoke(gameObject);
			// Pooled objects go back through the callback instead of being destroyed, and the
			// enabled state recorded at setup is restored.
			enabled = _resetPooledEnabled;
		} else {
			Destroy(gameObject);
		}
	}

	void OnDisable() {
		if(_tween != null) {
			Go.removeTween(_tween);
			// The reference is cleared only when pooled, so a reused instance starts without an
			// old tween.
			if(IsPooled) {
				_tween = null;
			}
		}
	}

	/// <summary>
	/// Spawn our destruction task list.
	/// </summary>
	void Start() {
		if(IsPooled) { return; }
		StartDestructSequences();
	}

	void OnEnable() {
		if(!IsPooled) { return; }
		StartDestructSequences();
	}

	private void StartDestructSequences() {
		// All steps are timed from now; scale and emit stop are placed before the destruct by
		// their durations. For example, with Delay 0.35 and ParticleLifetime 1, the emit stop
		// delay is -0.65.
		StaticCoroutine.Do(DoDestruct, Delay);
		// Disabling keeps Update-free sequencing; for pooled objects the next enable runs the
		// sequence again.
		this.enabled = false;

		// Do the sequences that are flagged to exist
		if (ScaleOut) {
			StaticCoroutine.Do(DoScaleOut, Delay - ScaleOutDuration);
		}
		if (StopSpawningParticles) {
			StaticCoroutine.Do(DoEmitStop, Delay - ParticleLifetime);
		}
	}

	private Action<GameObject> _destroyCallback;
	private bool _resetPooledEnabled;
}
