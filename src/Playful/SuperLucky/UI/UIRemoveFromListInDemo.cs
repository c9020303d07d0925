/*
 * Once the game configuration singleton exists, this object removes itself from the nearest UIList
 * above it when the game runs as a demo, and logs an error if no list is found.
 */
using Playful.SuperLucky.Global;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIRemoveFromListInDemo : MonoBehaviour
    {
        private IEnumerator Start()
        {
            // Start runs as a coroutine, so this polls each frame until the configuration has been
            // created.
            yield return new WaitUntil(() => GameConfiguration.Instance != null);

            if (GameConfiguration.Instance.IsDemo)
            {
                var parentList = HelperFunctions.FindComponentUpwards<UIList>(gameObject);
                if (parentList == null)
                {
                    Playful.Unity.Debug.DebugPlayful.LogErrorFormat("Could not find UIList component in parent of \"{0}\"", gameObject.name);
                    yield break;
                }
                parentList.DestroyListElementAndLayout(gameObject);
            }
        }
    }
}
