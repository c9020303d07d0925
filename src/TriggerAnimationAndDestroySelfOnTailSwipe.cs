/*
 * Reacts once to the player's tail swipe: it plays an animation trigger, sinks the object with a
 * relative tween, plays a damage effect and sound, and schedules its own destruction. It can also
 * turn off its colliders, and it starts a coroutine that launches collectables one at a time from
 * the spawn anchor. The _triggered flag turns every later collision event into a no-op, so the
 * sequence runs at most once per instance.
 */
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections;
using UnityEngine;

public class TriggerAnimationAndDestroySelfOnTailSwipe : Element {

    public float DestroyDuration = 3;
    public Animator Animator;
    public string AnimationTrigger;
    public Vector3 MovementOnDamage = Vector3.down * 10;
    public Transform SpawnAnchor;
    public string TriggerSound;
    public string DamageEffect;
    public string DamageSound;

    public string PrefabToSpawn = "Collectable/PhysicalShimmer";
    public int SpawnCount = 10;
    public float SpawnDuration = 2;
    public float SpawnRadius = 3;
    public float LaunchRadius = 6;
    public float MinimumLaunchSpeed = 10;
    public bool TurnOffColliders = true;

    private bool _triggered;
    private bool _hasTriggeredSound;

    private IEnumerator SpawnCollectables() {

        if(SpawnAnchor == null) {
            SpawnAnchor = transform;
        }
        
        // Spreads SpawnCount launches over SpawnDuration; with the defaults, 2 / 10 gives 0.2 s
        // between spawns. With SpawnCount 0 the float division gives infinity, but the loop never
        // runs.
        float delay = SpawnDuration / SpawnCount;

        for( int i = 0; i < SpawnCount; ++i ) {

            EffectUtil.ExplodePrefabFromArea(PrefabToSpawn, 1, SpawnAnchor.position, SpawnRadius, LaunchRadius, true, MinimumLaunchSpeed);

            yield return new WaitForSeconds(delay);
        }

    }

    private void OnPlayerCollision(PlayerCollisionEvent e) {

        if(!(_triggered) && e.CollisionType == PlayerCollisionType.TailSwipe) {
            _triggered = true;

            if(!string.IsNullOrEmpty(AnimationTrigger)) {
                if(Animator == null) {
                    Animator = GetComponentInChildren<Animator>();
                }

                if(Animator != null) {
                    Animator.SetTrigger(AnimationTrigger);
                }
            }

            if(MovementOnDamage.sqrMagnitude > 0) {
                // The tween ends 0.1 s before Destroy fires and moves the object by
                // MovementOnDamage relative to where it stands; a zero vector skips the tween.
                Go.to(transform, DestroyDuration - 0.1f, new GoTweenConfig().position(MovementOnDamage, true).setEaseType(GoEaseType.SineIn));
            }

            EffectUtil.PlayEffect(this, DamageEffect, false);

            if(!string.IsNullOrEmpty(DamageSound)) {
                // SpawnAnchor may still be null here, because the coroutine that defaults it
                // starts later, so the position falls back inline.
                PlayfulAudio.PostEventAt(DamageSound, SpawnAnchor != null ? SpawnAnchor.position : transform.position);
            }

            Destroy(gameObject, DestroyDuration);

            if(TurnOffColliders) {
                HelperFunctions.ToggleAllColliders(transform, false);
            }

            // Spawning runs on this component's coroutine, so it stops when the object is
            // destroyed; the default 2 s of spawns fits inside the 3 s lifetime.
            StartCoroutine(SpawnCollectables());
        }

    }

    void Start() {

        Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);

    }

}
