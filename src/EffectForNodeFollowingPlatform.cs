using Playful.SuperLucky.Global;
using Playful.SuperLucky.Platforming;
using Playful.SuperLucky.Special;
using UnityEngine;

/// <summary>
/// Holds only an effect name here.
/// </summary>
public class EffectForNodeFollowingPlatform : MonoBehaviour
{
    public string EffectToPlay;
}
