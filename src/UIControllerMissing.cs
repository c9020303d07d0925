/*
 * Shows a screen saying a controller or headset is missing. Static Show loads the prefab from
 * resources, instantiates it, picks which texts to show and plays the show effect. It returns the
 * instance, or null if the prefab is not found. Destroying the object plays the hide effect.
 */
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using UnityEngine;


public class UIControllerMissing : MonoBehaviour
{
    public GameObject NoControllerTitleText;
    public GameObject NoControllerBodyText;
    public GameObject NoHeadsetTitleText;
    public GameObject NoHeadsetBodyText;

    public string ShowScreenEffect = "peripheral_disconnected_screen_on";
    public string HideScreenEffect = "peripheral_disconnected_screen_off";
    
    void Start()
    {
    }

    void OnDestroy()
    {
        EffectUtil.PlayEffect(this, HideScreenEffect, false, false);
    }

    public static GameObject Show(bool missingController, bool missingHeadset)
    {
        // The path comes from the class name, so the prefab must be at
        // Prefabs/UI/UIControllerMissing.
        var prefab = ResourceLoader.Load<GameObject>("Prefabs/UI/" + nameof(UIControllerMissing));
        if (prefab == null)
        {
            DebugPlayful.LogError("Missing " + nameof(UIControllerMissing) + " Prefab!");
            return null;
        }

        var gObj = Instantiate(prefab);
        if (gObj != null)
        {
            UIControllerMissing menu = gObj.GetComponent<UIControllerMissing>();
            if (menu != null)
            {
                menu.ShowMissingHardwareText(missingController, missingHeadset);
                EffectUtil.PlayEffect(menu, menu.ShowScreenEffect,false, false);
            }
        }

        return gObj;
    }

    /// <summary>
    /// Lets callers close the screen; OnDestroy then plays the hide effect.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void ShowMissingHardwareText(bool missingController, bool missingHeadset)
    {
        // The headset takes precedence: with both flags true, only the headset texts are shown.
        if (missingHeadset)
        {
            missingController = false;
        }

        if (NoControllerTitleText != null)
        {
            NoControllerTitleText.SetActive(missingController);
        }
        if (NoControllerBodyText != null)
        {
            NoControllerBodyText.SetActive(missingController);
        }
        if (NoHeadsetTitleText != null)
        {
            NoHeadsetTitleText.SetActive(missingHeadset);
        }
        if (NoHeadsetBodyText != null)
        {
            NoHeadsetBodyText.SetActive(missingHeadset);
        }
    }
}
