/*
 * On each book scene change, keeps its game object active only when no other object has a
 * directional light, and deactivates it otherwise. The check does not run at Start itself.
 */
using UnityEngine;
using Playful.Unity.Events;

public class DisableIfOtherLightsArePresent : MonoBehaviour
{
    private void Check()
    {
        var lights = Object.FindObjectsOfType<Light>();
        var disable = true;
        for(int x = 0; x < lights.Length; x ++)
        {
            var light = lights[x];
            if (light.gameObject == gameObject)
                continue;
            if (light.type == LightType.Directional)
            {
                disable = false;
                break;
            }
        }
        gameObject.SetActive(disable);
    }
    void OnBookSceneChangeEvent(BookSceneChangeEvent e)
    {
        Check();
    }
    void Start()
    {
        GlobalEvents.Node.RegisterEventHandler<BookSceneChangeEvent>(OnBookSceneChangeEvent);
    }
}
