/*
 * Animator state behaviour that posts an audio event attached to the animator's transform when the
 * state is entered and, if enabled, stops it with a fade on exit. With replacements enabled, the
 * event name first goes through a StringReplacements component on the animator's object, when one
 * exists. The last posted sound ID is kept in a field and reused by the exit and disable stops.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Playful.Unity.Audio;

public class PostAudioEventAttached : StateMachineBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("stateEnterEventName")]
    private string _stateEnterEventName;
    [Tooltip("Check this box to enable string replacements.")]
    [SerializeField]
    private bool _useReplacementEventNames = false;
    private uint _soundId;
    [SerializeField]
    private bool _stopSoundOnExit = true;
    [SerializeField]
    private float _fadeAmount = 0.2f;

    private string GetReplacementEventNameFor(StringReplacements replacements, string eventName)
    {
        if (!replacements)
            return eventName;

        return replacements.TryReplaceString(eventName);
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (string.IsNullOrEmpty(_stateEnterEventName))
        {
            return;
        }

        if (_useReplacementEventNames)
        {
            _soundId = PlayfulAudio.PostEventAttached(GetReplacementEventNameFor(animator.gameObject.GetComponent<StringReplacements>(), _stateEnterEventName), animator.transform);
        }
        else
        {
            _soundId = PlayfulAudio.PostEventAttached(_stateEnterEventName, animator.transform);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// An ID of 0 counts as no sound to stop.
		if (_soundId != 0 && _stopSoundOnExit)
		{
            PlayfulAudio.Stop(_soundId, _fadeAmount);
        }
	}

    void OnDisable()
    {
        if( _soundId != 0 && _stopSoundOnExit ) {
            // Unlike the exit path, this stop passes no fade amount.
            PlayfulAudio.Stop( _soundId );
        }
    }
}
