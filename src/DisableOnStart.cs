/*
 * Deactivates its game object in Start, after an optional delay, and optionally already in Awake.
 */
using UnityEngine;
public class DisableOnStart : MonoBehaviour
{
    [SerializeField]
    private float _delay = 0f;
    [SerializeField]
    private bool _disableOnAwake;

    private void DisableMe()
    {
        // The flag is read when the call happens, so disabling the component before a delayed call
        // prevents the deactivation.
        if (enabled)
        {
            gameObject.SetActive(false);
        }
    }
    void Awake()
    {
        if (_disableOnAwake)
        {
            DisableMe();
        }
    }
    void Start()
    {
        if (_delay > 0)
        {
            HelperFunctions.DelayAction(this, DisableMe, _delay);
        }
        else
        {
            DisableMe();
        }
    }
}
