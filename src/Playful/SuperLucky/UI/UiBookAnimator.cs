/*
 * Plays a book-opening intro each time the object is enabled. A coroutine starts the camera and
 * book-pivot animations after a short delay and opens the book 0.8 seconds later. After another
 * 0.5 seconds it shows the world and enables depth of field on the main camera. Hide only
 * deactivates the world.
 */
using System.Collections;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UiBookAnimator : MonoBehaviour
    {
        [SerializeField] Animator cameraAnimator;
        [SerializeField] Animator bookPivotAnimator;
        [SerializeField] Animator bookAnimator;
        [SerializeField] GameObject World;

        public void Hide()
        {
            World.SetActive(false);
        }

        /// <summary>
        /// The world appears 0.05 + 0.8 + 0.5 = 1.35 seconds after enabling, measured in scaled
        /// time.
        /// </summary>
        IEnumerator RotateAndBegin()
        {
            yield return new WaitForSeconds(.05f);
            cameraAnimator.enabled = true;
            cameraAnimator.Play("SuperBookCameraStart");
            bookPivotAnimator.Play("OpenBook");

            yield return new WaitForSeconds(.8f);
            bookAnimator.Play("Open");

            yield return new WaitForSeconds(.5f);
            World.SetActive(true);
            // Assumes the main camera exists and carries a PostProcessDOF component.
            UnityEngine.Camera.main.gameObject.GetComponent<PostProcess.PostProcessDOF>().enabled = true;
        }

        void OnEnable()
        {
            StartCoroutine(RotateAndBegin());
        }

        void Update()
        {
        }
    }
}
