using Playful.SuperLucky.Effects;
using UnityEngine;
using Playful.Unity.Audio;
using System.Collections.Generic;

public class PlayEffectOnEnable : MonoBehaviour
{
    /// <summary>
    /// Daikon 04 - Shield Pickup
    /// 
    /// If true, this object will live bloop with the "AnimateScale" Effect 
    /// </summary>
    public bool BloopIn;

    /// <summary>
    /// Daikon 04 - Shield Pickup
    /// 
    /// If true, this object will play the effect once on the next enabled
    /// </summary>
    public bool Primed;

    public bool UseTransformRotation;
    
    public string Effect;

    public string Effect2;

    /// <summary>
    /// Daikon 04
    /// 
    /// Function to activate all PlayEffectOnEnable components attached 
    /// to the GameObject and all of its children
    /// </summary>
    public static void PrimeAndPlay(GameObject obj)
    {
        // Includes the object itself and inactive children, going by the documented purpose of
        // this helper.
        var objs = obj.transform.FindComponentsInChildren<PlayEffectOnEnable>();
        for(int i = 0; i < objs.Count; i++)
        {
            PlayEffectOnEnable comp = objs[i];
            if(comp != null)
            {
                comp.Primed = true;
                // OnEnable is called directly because the objects may already be enabled; the
                // frame check there stops a double spawn.
                comp.OnEnable();
            }
        }
    }

    private void DoEffect()
    {
        if (BloopIn)
        {
            var originalScale = this.transform.localScale;
            // Plays a scale tween against the current scale; the numeric arguments are passed
            // unchanged to ScaleTo.PlayTween.
            ScaleTo.PlayTween(this.transform, originalScale, 0.01f, 1.5f, 0.25f, true, false, true);
        }

        EffectUtil.PlayEffect(this, this.Effect, false, false);
        EffectUtil.PlayEffect(this, this.Effect2, false, false);

        if (_effectData != null)
        {
            if (UseTransformRotation)
            {
                _effectData.DoEffects(this.transform.position, this.transform.rotation, true);
            }
            else
            {
                _effectData.DoEffects(this.transform.position);
            }
        }

        if (!string.IsNullOrEmpty(this._Sound))
        {
            PlayfulAudio.PostEventAt(_Sound, this.transform.position);
        }
    }

    [SerializeField]
    private string _Sound;

    [SerializeField]
    private EffectData _effectData;

    private int _lastTriggerFrame = -1;

    void OnEnable()
    {
        // While this flag is set, enabling does nothing and a primed object stays primed for a
        // later enable.
        if (PlaySoundOnStart._HACK_LOADING_DIORAMA)
            return;

        // At most one spawn per frame, even when both PrimeAndPlay and Unity call OnEnable in the
        // same frame.
        if (this.Primed && Time.frameCount != _lastTriggerFrame)
        {
            _lastTriggerFrame = Time.frameCount;
            StartCoroutine(SpawnEffect());
        }
    }

    private System.Collections.IEnumerator SpawnEffect()
    {
        // Waits two frames, then until the audio system is ready, before playing effects and
        // sound.
        yield return null;
        yield return null;

        while (!PlayfulAudio.IsReady())
        {
            yield return null;
        }

        DoEffect();
    }

    private void Prime()
    {
        Primed = true;
    }
}
