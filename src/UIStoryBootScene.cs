using Playful.SuperLucky.Input;
using Playful.Unity.Audio;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Once the "just a moment" loading screen goes away, this moves a logo to the center of the screen and
/// spawns an animated book.
/// </summary>
public partial class UIStoryBootScene : MonoBehaviour
{
    /// <summary>
    /// Book opening animation.
    /// </summary>
    public Animator BookAnimator;

    /// <summary>
    /// After we move the logo and spawn the book, wait a moment before we trigger the end of the logo anim.
    /// </summary>
    public float EffectDelay = 1.0f;

    /// <summary>
    /// Wait this long before we trigger the fade-out of the story boot screen.
    /// </summary>
    public float FadeOutDelay = 0.25f;

    /// <summary>
    /// How long the logo should move to its target.
    /// </summary>
    public float MoveDuration = 1.0f;

    /// <summary>
    /// This transform represents the final location of the book...
    /// </summary>
    public Transform BookTargetAnchor;

    /// <summary>
    /// This should be inside the logo object.
    /// </summary>
    public GameObject ProgressIndicator;

    /// <summary>
    /// Remember if we have started the sequence yet.
    /// </summary>
    bool _startedSequence;

    /// <summary>
    /// Activated when the fade-out begins.
    /// </summary>
    public GameObject ToActivateOnFadeOutBegin;

    void Update()
    {
        // The sequence starts once; further progress presses are ignored.
        if(_startedSequence)
        {
            return;
        }

        if(GlobalInputManager.IsProgressKeyDown)
        {
            _startedSequence = true;
            if(ProgressIndicator != null)
            {
                // The prompt is hidden before the book opens so it cannot be pressed again.
                ProgressIndicator.SetActive(false);
            }
            StartCoroutine(OpenBook());
        }
    }
}
