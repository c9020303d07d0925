/*
 * Holds one Effect.EffectSetup as an inspector field and has no behavior.
 */
using Playful.SuperLucky.VFX;
using UnityEngine;

public class LinkedEffectSetup : MonoBehaviour
{
	public Effect.EffectSetup Setup;
}
