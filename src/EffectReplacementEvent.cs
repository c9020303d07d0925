/*
 * Carries an effect setup and its name to global listeners; ReplacementEffectSetup starts equal to
 * the original setup, and a listener may assign a different one for the caller to use.
 */
using Playful.SuperLucky.Gameplay;
using UnityEngine;

public class EffectReplacementEvent
{
    public EffectReplacementEvent(Effect.EffectSetup effectSetup, string effectString)
    {
        Initialize(effectSetup, effectString);
    }

    public Effect.EffectSetup EffectSetup { get; private set; }

    public string EffectString { get; private set; }

    public Effect.EffectSetup ReplacementEffectSetup;

    public void Initialize(Effect.EffectSetup effectSetup, string effectString)
    {
        EffectSetup = ReplacementEffectSetup = effectSetup;
        EffectString = effectString;
    }
}
