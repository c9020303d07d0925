/*
 * Shows a death-screen UI that persists across scene loads: it displays the life count, then
 * animates a lost life or a defeat, and it also offers circle-shaped camera fades centred on a
 * viewport point. SetState is the entry point. It records the new state, activates the object when
 * showing, and hands SetStateRoutine to StaticCoroutine.Do. SetStateRoutine reads the life total,
 * fills the old and new life texts through ShowLives and fires animator triggers after configured
 * delays. Hiding goes through the same routine, which fades out before deactivating.
 * TriggerHeadChange swaps the head to its angry texture and plays the effects configured for the
 * last recorded death and damage type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Audio;
using TMPro;
using UnityEngine;

public class UIDeathScreen : MonoBehaviour {
    public GameObject DefeatText = null;
    public GameObject LivesRoot;
    public TextMeshPro NewLifeText;
    public TextMeshPro OldLifeText;

    public Animator LivesAnimator = null;
    public string LivesAnimatorTrigger = "Action";
    /// <summary>
    /// Seconds waited in the lost-life and defeat states after the starting count is shown, before
    /// the texts change and the animator trigger fires.
    /// </summary>
    public float LivesAnimatorTriggerDelay = 1f;

    /// <summary>
    /// Used only when hiding; the circle fade-out uses the separate _fadeDuration field below.
    /// </summary>
    public float FadeDuration = 0.35f;

    public Renderer LuckyHead;
    public Texture NormalHead;
    public Texture AngryHead;
    /// <summary>
    /// Final wait in the lost-life and defeat branches, so the routine ends only after the
    /// animation has had this long to play.
    /// </summary>
    public float DelayAfterLifeLostTriggerBeforeFadeOut = 2f;
    public float WaitDurationAfterFadeOut = 0.25f;

    public string LifeLostEffect = "UI/Life_Lost_Particle";

    public Material FadeCircleMaterial;

    /// <summary>
    /// Updated before the routine runs, so calling SetState again with the same state returns null.
    /// </summary>
    public DeathScreenState State { get; private set; }
    private bool _started;

    [SerializeField]
    private CameraFadeController _fadeController = null;

    /// <summary>
    /// A copy of FadeCircleMaterial, so setting the circle centre does not change the shared asset.
    /// It stays null when no material is assigned, and the circle fades then pass null to
    /// FadeFromTo.
    /// </summary>
    private Material _instancedFadeCircleMaterial = null;

    public string FadeCircleCenterPropertyName = "_OverlayCenter";

    /// <summary>
    /// One row of the effect table: TriggerHeadChange plays every listed effect of each row whose
    /// DeathType and DamageType both match the last death, so duplicate rows play their effects
    /// twice.
    /// </summary>
    [Serializable]
    private class DeathEffectPair {
        public DeathType DeathType;
        public DamageType DamageType = DamageType.Default;
        public List<string> Effects = new List<string>();
    }

    [SerializeField]
    private List<DeathEffectPair> _effectPairs = new List<DeathEffectPair>();

    [Header("Fade Out")]
    [SerializeField]
    private float _delayBeforeFade = 0.5f;
    [SerializeField]
    private float _fadeDuration = 0.35f;
    [SerializeField]
    private float _holdDurationAfterFade = 1f;
    [SerializeField]
    private float _fadeEndDuration = 0.5f;
    /// <summary>
    /// Intensity the circle stops at after the first stage, held for _holdDurationAfterFade before
    /// it closes fully to 1.
    /// </summary>
    [SerializeField]
    private float _initialFadeOutValue = 0.7f;
    [SerializeField]
    private AnimationCurve _initialFadeOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField]
    private AnimationCurve _finalFadeOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Header("Fade In")]
    [SerializeField]
    private float _fadeInDuration = 0.5f;
    [SerializeField]
    private AnimationCurve _fadeInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    private Vector3 _scoreTextScale = Vector3.one;

    /// <summary>
    /// State is set to Hidden before the object is deactivated, so OnDisable's check, if it runs,
    /// starts no hide routine.
    /// </summary>
    private void Awake() {
        if (FadeCircleMaterial != null) { _instancedFadeCircleMaterial = new Material(FadeCircleMaterial); }
        State = DeathScreenState.Hidden;
        gameObject.SetActive(false);
        DontDestroyOnLoad(gameObject);
    }

    private void Start() {
        StartIfNotStarted();
    }

    /// <summary>
    /// Sends an outside disable through SetState. If the whole object was deactivated, SetState
    /// sees activeSelf false and only records Hidden. If just this component was disabled, the hide
    /// fade runs.
    /// </summary>
    private void OnDisable() {
        if (State != DeathScreenState.Hidden) {
            SetState(DeathScreenState.Hidden);
        }
    }

    /// <summary>
    /// Resets the screen to show `count` as the old value: it activates the object, hides the
    /// defeat text, clears the new text and restores the normal head.
    /// </summary>
    private void ShowLives(int count) {
        gameObject.SetActive(true);

        if (LivesRoot != null) {
            LivesRoot.SetActive(true);
        }

        if (DefeatText != null) {
            DefeatText.SetActive(false);
        }

        if (NewLifeText != null) {
            NewLifeText.text = string.Empty;
        }

        if (OldLifeText != null) {
            OldLifeText.text = count.ToString();
        }

        SetHeadTexture(false);
        return;
    }

    private int GetLifeTotal() {
        return SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue();
    }

    /// <summary>
    /// The life total is read once at the start. In the lost-life branch it is the new count and
    /// total+1 the old one: with 2 lives left the screen goes from 3 to 2. The defeat branch
    /// ignores it and writes the fixed values "1" and "0!".
    /// </summary>
    private IEnumerator SetStateRoutine(DeathScreenState state) {
        var lifeTotal = GetLifeTotal();

        // When hiding, fade out before deactivating.
        var duringFade = state == DeathScreenState.Hidden;

        // Visible states clear the fade intensity to 0 so the screen is not covered. Hidden has no
        // case in the switch below, so hiding ends here, after the fade, the extra wait (which
        // happens even without a controller) and deactivation.
        if (!duringFade) {
            if (_fadeController != null) {
                _fadeController.SetCurrentIntensity(0f);
            }

        }
        else {
            if (_fadeController != null) {
                _fadeController.FadeOut(FadeDuration, 0f);
                yield return new WaitForSeconds(FadeDuration);
            }

            yield return new WaitForSeconds(WaitDurationAfterFadeOut);

            gameObject.SetActive(false);
        }

        switch (state) {
            case DeathScreenState.ShowingLives:
                ShowLives(lifeTotal);

                if (LivesAnimator != null) {
                    // Every branch sets "Reset" just before its own state trigger.
                    LivesAnimator.SetTrigger("Reset");
                    LivesAnimator.SetTrigger("ShowLives");
                }
                break;
            case DeathScreenState.ShowingLivesLost:
                if (_fadeController != null) {
                    _fadeController.SetCurrentIntensity(0f);
                }

                ShowLives(lifeTotal + 1);

                // Lets the starting count show for this long before it is replaced.
                yield return new WaitForSeconds(LivesAnimatorTriggerDelay);

                if (NewLifeText != null) {
                    NewLifeText.text = lifeTotal.ToString();
                }

                if (OldLifeText != null) {
                    OldLifeText.text = (lifeTotal + 1).ToString();
                }

                if (LivesAnimator != null) {
                    LivesAnimator.SetTrigger("Reset");
                    LivesAnimator.SetTrigger("ShowLivesLost");
                }

                yield return new WaitForSeconds(DelayAfterLifeLostTriggerBeforeFadeOut);

                break;
            case DeathScreenState.ShowingDefeat:
                ShowLives(0);

                if (_fadeController != null) {
                    _fadeController.SetCurrentIntensity(0f);
                }

                yield return new WaitForSeconds(LivesAnimatorTriggerDelay);

                if (NewLifeText != null) {
                    NewLifeText.text = "0!";
                }

                if (OldLifeText != null) {
                    OldLifeText.text = "1";
                }
                if (LivesAnimator != null) {
                    LivesAnimator.SetTrigger("Reset");
                    LivesAnimator.SetTrigger("ShowLivesDefeat");
                }

                yield return new WaitForSeconds(DelayAfterLifeLostTriggerBeforeFadeOut);


                break;
        }
    }

    /// <summary>
    /// Starts fully covered at intensity 1, centres the circle on the viewport point and opens it
    /// to 0 over _fadeInDuration. Without a controller it does nothing. Without the material or
    /// property name, the centre is left unset.
    /// </summary>
    private IEnumerator CircleFadeInRoutine(Vector3 viewportPosition, CameraFadeController fadeController) {
        if (fadeController != null) {
            fadeController.SetCurrentIntensity(1f);
        }
        else {
            yield break;
        }

        if (_instancedFadeCircleMaterial != null && !string.IsNullOrEmpty(FadeCircleCenterPropertyName)) {
            _instancedFadeCircleMaterial.SetVector(FadeCircleCenterPropertyName, viewportPosition);
        }

        fadeController.FadeFromTo(fadeController.CurrentFadeIntensity, 0f, _fadeInDuration, _fadeInCurve,
            _instancedFadeCircleMaterial);

        yield return new WaitForSeconds(_fadeInDuration);

    }

    /// <summary>
    /// Runs in stages: start clear, wait, close partway to _initialFadeOutValue, call
    /// onCircleHalfClosed, hold, close to 1, then call onCircleClosed. With the defaults, the
    /// half-closed callback fires after 0.5+0.35 = 0.85 s and the closed one after 2.35 s. Only the
    /// first delay uses unscaled time; the later waits follow Time.timeScale.
    /// </summary>
    private IEnumerator CircleFadeOutRoutine(Vector3 viewportPosition, CameraFadeController fadeController,
        Action onCircleHalfClosed, Action onCircleClosed) {

        if (fadeController != null) {
            fadeController.SetCurrentIntensity(0f);
        }
        else {
            yield break;
        }

        if (_instancedFadeCircleMaterial != null && !string.IsNullOrEmpty(FadeCircleCenterPropertyName)) {
            _instancedFadeCircleMaterial.SetVector(FadeCircleCenterPropertyName, viewportPosition);
        }

        yield return new WaitForSecondsRealtime(_delayBeforeFade);

        fadeController.FadeFromTo(fadeController.CurrentFadeIntensity, _initialFadeOutValue, _fadeDuration,
            _initialFadeOutCurve, _instancedFadeCircleMaterial);

        yield return new WaitForSeconds(_fadeDuration);

        if (onCircleHalfClosed != null) { onCircleHalfClosed(); }

        yield return new WaitForSeconds(_holdDurationAfterFade);

        fadeController.FadeFromTo(fadeController.CurrentFadeIntensity, 1f, _fadeEndDuration, _finalFadeOutCurve,
            _instancedFadeCircleMaterial);

        yield return new WaitForSeconds(_fadeEndDuration);

        if (onCircleClosed != null) {
            onCircleClosed();
        }
    }

    /// <summary>
    /// Uses the caller's fadeController, not the serialized _fadeController.
    /// </summary>
    public Coroutine PlayCircleFadeIn(Vector3 viewportCenter, CameraFadeController fadeController) {
        return StaticCoroutine.Do(CircleFadeInRoutine(viewportCenter, fadeController));
    }

    public Coroutine PlayCircleFadeOut(Vector3 viewportCenter, CameraFadeController fadeController,
        Action onCircleHalfClosed = null, Action onCircleClosed = null) {

        return StaticCoroutine.Do(CircleFadeOutRoutine(viewportCenter, fadeController, onCircleHalfClosed,
            onCircleClosed));

    }

    /// <summary>
    /// Returns null for a repeated state, or when hiding an already inactive object (no fade then).
    /// Nothing here stops a routine that is still running, so quick successive calls can overlap.
    /// </summary>
    public Coroutine SetState(DeathScreenState state) {
        if (State == state) return null;

        State = state;

        if (state != DeathScreenState.Hidden) {
            gameObject.SetActive(true);
        }
        else {
            if (!gameObject.activeSelf) {
                return null;
            }
        }

        return StaticCoroutine.Do(SetStateRoutine(State));
    }

    /// <summary>
    /// Writes the chosen texture to the "_Texture" property of the per-renderer material requested
    /// for this component. It returns silently if the renderer or the material is missing.
    /// </summary>
    public void SetHeadTexture(bool angry) {
        if (LuckyHead == null) return;

        var texture = angry ? AngryHead : NormalHead;

        var material = MaterialInstanceController.RequestFirstInstancedMaterial(this, LuckyHead);

        if (material == null) {
            return;
        }

        material.SetTexture("_Texture", texture);
    }

    /// <summary>
    /// Also plays LifeLostEffect centred on the old life text and posts the tick audio event. Table
    /// effects play on the head only when LuckyHead is assigned.
    /// </summary>
    public void TriggerHeadChange() {
        SetHeadTexture(true);

        if (OldLifeText != null) {
            EffectUtil.PlayCenteredEffect(OldLifeText, LifeLostEffect, false);
        }

        PlayfulAudio.PostEvent("Vox_DeathScreenTick");

        if (LuckyHead != null) {
            var deathType = CheckpointManager.LastDeathType;
            var damageType = CheckpointManager.LastDamageType;

            for (int i = 0; i < _effectPairs.Count; i++) {
                var effect = _effectPairs[i];

                if (effect.DeathType != deathType) {
                    continue;
                }

                if (effect.DamageType != damageType) {
                    continue;
                }

                for (int j = 0; j < effect.Effects.Count; j++) {
                    EffectUtil.PlayCenteredEffect(LuckyHead, effect.Effects[j], false);
                }
            }
        }
    }

    /// <summary>
    /// Only the first call sets _started; later calls, including the one from Start, return early.
    /// </summary>
    public void StartIfNotStarted() {
        if (_started) return;

        _started = true;
    }
}
