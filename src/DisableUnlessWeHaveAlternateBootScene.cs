/*
 * Deactivates its game object in Start unless the config has a non-empty bootScene value.
 */
using UnityEngine;
using Playful.Unity.Config;

public class DisableUnlessWeHaveAlternateBootScene : MonoBehaviour
{
    void Start()
    {
        string bootScene = null;
        if(ConfigUtility.GetValue("bootScene", ref bootScene) == false || 
           string.IsNullOrEmpty(bootScene) == true)
        {
            gameObject.SetActive(false);
        }
    }
}
