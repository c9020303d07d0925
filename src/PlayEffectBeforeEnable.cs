using UnityEngine;

/// <summary>
/// Reveals an object with an effect: DoTheThing plays Effect where the object stands and then
/// switches the object on.
/// </summary>
public class PlayEffectBeforeEnable : MonoBehaviour
{
    public string Effect;

    public void DoTheThing()
    {
        EffectUtil.PlayEffectAt(this, Effect, transform.position);
        gameObject.SetActive(true);
    }
}
