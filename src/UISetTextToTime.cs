using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Records;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;

/// <summary>
/// Intended for use on level-completion
/// </summary>
public class UISetTextToTime : MonoBehaviour
{
    /// <summary>
    /// Target text for displaying recorded time (on shutdown)
    /// </summary>
    public TextMeshPro TimeText;

    /// <summary>
    /// Target text for displaying recorded time (on shutdown)
    /// </summary>
    public TextMeshPro BestTime;

    /// <summary>
    /// Displays what the bronze medal time is for the current level (on start)
    /// </summary>
    public TextMeshPro BronzeTimeText;

    /// <summary>
    /// Displays what the silver medal time is for the current level (on start)
    /// </summary>
    public TextMeshPro SilverTimeText;

    /// <summary>
    /// Displays what the gold medal time is for the current level (on start)
    /// </summary>
    public TextMeshPro GoldTimeText;

    /// <summary>
    /// Shown when the fish medal was earned
    /// </summary>
    public GameObject FishMedal;

    /// <summary>
    /// Shown when the bronze medal was earned
    /// </summary>
    public GameObject BronzeMedal;

    /// <summary>
    /// Shown when the silver medal was earned
    /// </summary>
    public GameObject SilverMedal;

    /// <summary>
    /// Shown when the gold medal was earned
    /// </summary>
    public GameObject GoldMedal;

    /// <summary>
    /// Used to activate the best medal text
    /// </summary>
    public GameObject BronzeTimeRoot;

    /// <summary>
    /// Used to activate the best medal text
    /// </summary>
    public GameObject SilverTimeRoot;

    /// <summary>
    /// Used to activate the best medal text
    /// </summary>
    public GameObject GoldTimeRoot;

    /// <summary>
    /// Used to trigger the reward animation
    /// </summary>
    public Animator RewardAnimator;

    /// <summary>
    /// Used to wobble the time text
    /// </summary>
    public bool DoChoreography;

    /// <summary>
    /// The delay before the completion choreography begins.
    /// </summary>
    public float InitialChoreographyDelay = 0.5f;

    /// <summary>
    /// The time after blooping time items before moving on.
    /// </summary>
    public float PostBloopDelay = 0.25f;

    public UIWobble WobbleController;

    public string WobbleCompleteEffect;

    public string SfxMenuAppearSuccess;

    public string SfxMenuAppearFailure;

    public string RewardEffectGold;

    public string RewardEffectSilver;

    public string RewardEffectBronze;

    public string RewardEffectFailure;

    /// <summary>
    /// Which direction to wobble on reward spin completion...
    /// </summary>
    public Vector3 WobbleOnRewardSpinComplete = Vector3.up;
    bool _timeIsBestTime = false;
    void OnRewardWobble()
    {
        if (WobbleController != null)
        {
            WobbleController.Wobble(WobbleOnRewardSpinComplete);
            EffectUtil.PlayEffect(WobbleController, WobbleCompleteEffect);
        }
    }

    IEnumerator CompletionRoutine()
    {
        // The whole sequence runs after the delay; times and medals should be set before it
        // starts.
        yield return new WaitForSeconds(InitialChoreographyDelay);
        
        // Times are hidden first so they can scale in again after the medal bloop.
        TimeText.gameObject.SetActive(false);
        BestTime.gameObject.SetActive(false);

        Transform medalTransform = null;
        // Only the best earned medal's time row is blooped, checked from gold downward; with none
        // active the bloop is skipped.
        if(GoldMedal.activeSelf)
        {
            medalTransform = GoldTimeRoot.transform;
        }
        else if(SilverMedal.activeSelf)
        {
            medalTransform = SilverTimeRoot.transform;
        }
        else if(BronzeMedal.activeSelf)
        {
            medalTransform = BronzeTimeRoot.transform;
        }

        if(medalTransform != null)
        {
            yield return StartCoroutine(BloopRoutine(medalTransform));
        }

        if(RewardAnimator != null)
        {
            RewardAnimator.SetTrigger("Action");
        }

        TimeText.gameObject.SetActive(true);
        BestTime.gameObject.SetActive(true);

        // Matching strings mean this run set the best time, so both texts scale in together and
        // the routine waits on the second.
        if (TimeText.text == BestTime.text)
        {
            StartCoroutine(ScaleRoutine(TimeText.transform));
            yield return StartCoroutine(ScaleRoutine(BestTime.transform));
        }
        else
        {
            yield return StartCoroutine(ScaleRoutine(TimeText.transform));
        }
    }

    IEnumerator BloopRoutine(Transform trans, float duration = 0.25f, float scale = 1.5f)
    {
        // The tween scales from 1 to the given scale and is polled each frame, so the routine ends
        // only once it leaves the Running state.
        AbstractGoTween scaleTween = ScaleTo.PlayTween(trans, trans.localScale, 1.0f, scale, duration, true, true, false);
        while(scaleTween.state == GoTweenState.Running)
        {
            yield return null;
        }
        yield return new WaitForSeconds(PostBloopDelay);
    }

    IEnumerator ScaleRoutine(Transform trans, float duration = 0.25f, float scale = 1.2f)
    {
        // Begin the effect at close to zero.
        AbstractGoTween scaleTween = ScaleTo.PlayTween(trans, trans.localScale, 0.01f, scale, duration, true, true, false);
        while(scaleTween.state == GoTweenState.Running)
        {
            yield return null;
        }
        yield return new WaitForSeconds(PostBloopDelay);
    }
}
