/*
 * Holds an effect name in EffectToPlay for other code to read.
 */
using Playful.SuperLucky.Global;
using UnityEngine;

public class EffectForNodeFollowingPlatform : MonoBehaviour
{
    public string EffectToPlay;
}
