// Stand-in for Wwise's AkAudioListener: marks the object whose position the sound engine hears from.
using UnityEngine;

[RequireComponent(typeof(AkGameObj))]
public class AkAudioListener : MonoBehaviour
{
}
