/*
 * Defines the trauma asset (shake noise, rumble, sound and default range) and static helpers that
 * apply it. ApplyTraumaNoSound attaches a TraumaObject to a given or newly created GameObject and
 * passes it the squared range. The ApplyTrauma overloads check the profile and call
 * ApplyTraumaNoSound. They then post the profile's sound at a position or attached to a transform
 * and schedule that sound to stop after the duration. StopTrauma ends an effect early by
 * destroying the TraumaObject on a transform.
 */
using AK.Wwise;
using Cinemachine;
using Playful.SuperLucky.Input;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using System;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
/// <summary>
/// Trauma profiles are used to create camera shake and rumble effects when they are applied.
/// Unless specified, any range value is in units (meters).
/// </summary>
[CreateAssetMenu(fileName = "TraumaProfile", menuName = "TraumaProfile")]
public class TraumaProfile : ScriptableObject
{
    [NoiseSettingsProperty]
    public NoiseSettings ShakeProfile;

    public RumbleProfile RumbleProfile;

    public AK.Wwise.Event SoundEvent;

    [HideInInspector]
    public string SoundEventName;

    public float DefaultAttenuationRange = 15f;
}

public static class TraumaUtility
{
    public static void ApplyTraumaNoSound(TraumaProfile trauma, float duration, Transform parent = null,
        float attenuationRange = float.MaxValue)
    {
        if (trauma == null)
        {
            DebugPlayful.LogError("No trauma profile set");
            return;
        }

        // Create a parent if one isn't provided
        if (parent == null)
        {
            // A newly created object sits at the world origin, so the TraumaObject measures player
            // range from there.
            parent = new GameObject($"_trauma Object {trauma.name}").transform;
        }

        // Passing NaN selects the profile's DefaultAttenuationRange. The default float.MaxValue is
        // kept and means unlimited range.
        if (float.IsNaN(attenuationRange))
        {
            attenuationRange = trauma.DefaultAttenuationRange;
        }

        // Add a component to track the trauma and initialize it
        TraumaObject traumaObject = parent.gameObject.AddComponent<TraumaObject>();
        // Squaring a large range overflows float (the default float.MaxValue becomes infinity), so
        // the result is clamped to float.MaxValue before the cast. A range of 15 simply gives 225.
        double rangeSqr = attenuationRange * attenuationRange;
        if (rangeSqr > float.MaxValue)
        {
            rangeSqr = float.MaxValue;
        }

        traumaObject.SetInitParams(trauma, duration, (float)rangeSqr);
    }

    public static void ApplyTrauma(TraumaProfile trauma, float duration, Vector3 position,
        float attenuationRange = float.MaxValue)
    {
        if (trauma == null)
        {
            DebugPlayful.LogError("No trauma profile set");
            return;
        }

        // Create a parent object and position it
        GameObject parent = new GameObject($"_trauma Object {trauma.name}");
        parent.transform.position = position;
        ApplyTraumaNoSound(trauma, duration, parent.transform, attenuationRange);

        PlayfulAudioObject audioObject;
        // The sound is posted by SoundEventName. The returned audio object is captured by the
        // delayed callback, which stops it after duration seconds if one was returned.
        PlayfulAudio.PostEventAt(trauma.SoundEventName, position, out audioObject);
        StaticCoroutine.Do(() =>
        {
            if (audioObject != null)
            {
                audioObject.Stop();
            }
        },
        duration);
    }

    public static void ApplyTrauma(TraumaProfile trauma, float duration, Transform parent,
        float attenuationRange = float.MaxValue)
    {
        if (trauma == null)
        {
            DebugPlayful.LogError("No trauma profile set");
            return;
        }

        ApplyTraumaNoSound(trauma, duration, parent, attenuationRange);

        PlayfulAudioObject audioObject;
        // The sound follows parent and, like the positional overload, is stopped after duration
        // seconds.
        PlayfulAudio.PostEventAttached(trauma.SoundEventName, parent, out audioObject);
        StaticCoroutine.Do(() =>
        {
            if (audioObject != null)
            {
                audioObject.Stop();
            }
        },
        duration);
    }

    public static void StopTrauma(Transform parent)
    {
        // Destroys only the first TraumaObject on the transform, and its OnDestroy stops the shake
        // and rumble. A sound posted by ApplyTrauma is not stopped here.
        TraumaObject trauma = parent.GetComponent<TraumaObject>();
        if (trauma != null)
        {
            UnityEngine.Object.Destroy(trauma);
        }
    }

    public enum TraumaPlayType
    {
        Duration,
        Start,
        Stop,
    }
}
}
