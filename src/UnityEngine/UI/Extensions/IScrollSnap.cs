/*
 * Scroll snap contract that changes or reads the current page, toggles lerping and starts a screen
 * change.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    internal interface IScrollSnap
    {
        void ChangePage(int page);
        void SetLerp(bool value);
        int CurrentPage();
        void StartScreenChange();
    }
}
