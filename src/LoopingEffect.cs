/*
 * Plays a looping sound attached to a transform and stops it on request or when the component is
 * disabled. Assigning Sound derives a matching pair of start and stop event names; _sound holds
 * the playing id, with 0 meaning nothing is playing, so Play never starts a second copy and Stop
 * does nothing when idle.
 */
using System;
using Playful.Unity.Audio;
using UnityEngine;

[AddComponentMenu("")]
public class LoopingEffect : MonoBehaviour
{
    public string StartEvent;
    public string EndEvent;
	
    private string _soundName;
    private uint _sound;

    public string Sound
    {
        get
        {
            return _soundName;
        }
        // Strips a trailing _Play in any case, then appends suffixes: both loop and loop_PLAY give
        // loop_Play and loop_Stop; null or empty clears both names.
        set
        {
            _soundName = value;
            if (string.IsNullOrEmpty(_soundName))
            {
                StartEvent = (EndEvent = null);
                return;
            }
            string soundName = _soundName;
            if (soundName.EndsWith("_Play", StringComparison.OrdinalIgnoreCase))
            {
                soundName = soundName.Substring(0, soundName.Length - "_Play".Length);
            }
            StartEvent = soundName + "_Play";
            EndEvent = soundName + "_Stop";
        }
    }
	
    /// <summary>
    /// Stops the playing id with the given fade, then posts the end event and clears the id.
    /// </summary>
    public void Stop(float fadeDuration = 0f)
    {
        if (_sound != 0U)
        {
            PlayfulAudio.Stop(_sound, fadeDuration);
            PlayfulAudio.PostEventAttached(EndEvent, base.transform);
            _sound = 0U;
        }
    }
	
    private void OnDisable()
    {
        Stop(0f);
    }
	
    public void Play()
    {
        // Does nothing on an inactive object, so calling Play before activation starts no sound.
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        if (_sound == 0U && StartEvent != null)
        {
            _sound = PlayfulAudio.PostEventAttached(StartEvent, base.transform);
        }
    }
	
    /// <summary>
    /// Creates the holder, parented at attach's origin when given, but does not start the sound.
    /// </summary>
    public static LoopingEffect Create(string sound, Transform attach)
    {
        LoopingEffect loopingEffect = new GameObject("_LoopingEffect").AddComponent<LoopingEffect>();
        loopingEffect.Sound = sound;
        if (attach != null)
        {
            loopingEffect.transform.parent = attach;
            loopingEffect.transform.localPosition = Vector3.zero;
        }
        return loopingEffect;
    }
	
    public static LoopingEffect Play(string sound, Transform attach)
    {
        LoopingEffect loopingEffect = new GameObject("_LoopingEffect").AddComponent<LoopingEffect>();
        loopingEffect.Sound = sound;
        if (attach != null)
        {
            loopingEffect.transform.parent = attach;
            loopingEffect.transform.localPosition = Vector3.zero;
        }
        loopingEffect.Play();
        return loopingEffect;
    }
	
    public static LoopingEffect Play(string sound, Vector3 position)
    {
        LoopingEffect loopingEffect = new GameObject("_LoopingEffect").AddComponent<LoopingEffect>();
        loopingEffect.Sound = sound;
        loopingEffect.transform.position = position;
        loopingEffect.Play();
        return loopingEffect;
    }
}
