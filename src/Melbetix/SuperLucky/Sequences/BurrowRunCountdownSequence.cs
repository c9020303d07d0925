/*
 * Locks player input and waits until the global fade-out is released. It then shows the countdown
 * and unlocks input before the longest clip on layer 0 ends. The wait is that clip's length minus
 * ReadyAnimLength. Example: a 4-second clip with ReadyAnimLength 1 unlocks input 3 seconds after
 * the countdown appears.
 */
using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    public class BurrowRunCountdownSequence : MonoBehaviour
    {
		public GameObject CountdownObject;
        public Animator CountdownAnimator;
        public float ReadyAnimLength;

        // Use this for initialization
        IEnumerator Start()
        {
            PlayerController.Instance.AddInputLock(this);

            yield return GlobalFadeController.ReleaseFadeOut(this);

            CountdownObject.SetActive(true);
            AnimatorClipInfo[] clipInfos = CountdownAnimator.GetCurrentAnimatorClipInfo(0);
			float waitTime = 0f;
			// Uses the longest of the clips currently playing on layer 0. With no clip info,
			// waitTime stays zero.
			foreach (AnimatorClipInfo clipInfo in clipInfos)
			{
				if (waitTime < clipInfo.clip.length)
					waitTime = clipInfo.clip.length;
			}

            yield return new WaitForSeconds(waitTime - ReadyAnimLength);

            PlayerController.Instance.RemoveInputLock(this);
        }
    }
}
