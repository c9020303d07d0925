using System.Collections;
using Playful.SuperLucky.Global;
using UnityEngine;

public partial class UIStoryBootScene
{
    /// <summary>
    /// Moves the logo onto the book's place over MoveDuration, spawns the book there and opens it,
    /// ends the logo animation after EffectDelay, then after FadeOutDelay fades the screen out and
    /// loads the next level behind the fade.
    /// </summary>
    IEnumerator OpenBook()
    {
        Vector3 start = transform.position;
        for (float t = 0f; t < MoveDuration; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(start, BookTargetAnchor.position, t / MoveDuration);
            yield return null;
        }
        transform.position = BookTargetAnchor.position;

        if (BookAnimator != null)
        {
            BookAnimator.transform.SetPositionAndRotation(BookTargetAnchor.position, BookTargetAnchor.rotation);
            BookAnimator.gameObject.SetActive(true);
            BookAnimator.SetTrigger("Open");
        }

        yield return new WaitForSeconds(EffectDelay);
        Animator logoAnimator = GetComponent<Animator>();
        if (logoAnimator != null)
        {
            logoAnimator.SetTrigger("End");
        }

        yield return new WaitForSeconds(FadeOutDelay);
        if (ToActivateOnFadeOutBegin != null)
        {
            ToActivateOnFadeOutBegin.SetActive(true);
        }
        yield return GlobalFadeController.RequestFadeOut(this);
        yield return Game.LoadNextLevelAsync();
        yield return GlobalFadeController.ReleaseFadeOut(this);
    }
}
