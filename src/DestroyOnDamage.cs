/*
 * Handles a bonk or a damage interaction by calling Splode. Splode activates ObjectToEnable, then
 * destroys this GameObject or only disables this component, and plays DestroyEffect.
 * ObjectToEnable may be a GameObject, which is activated, or a Behaviour, which is enabled; any
 * other object type is left untouched.
 */
using Playful.Events;
using Playful.SuperLucky.Interactions;

public class DestroyOnDamage : Element {

    [UnityEngine.SerializeField]
    private bool _destroySelfOnImpact = true;

    [UnityEngine.SerializeField]
    private bool _disableSelfOnImpact;

    public string DestroyEffect;

    public UnityEngine.Object ObjectToEnable;

    #region public
    public void Splode()
    {
        if (ObjectToEnable != null)
        {
            var asGameObject = ObjectToEnable as UnityEngine.GameObject;
            if (asGameObject != null)
                asGameObject.SetActive(true);
            else
            {
                var asBehaviour = ObjectToEnable as UnityEngine.Behaviour;
                if (asBehaviour != null)
                    asBehaviour.enabled = true;
            }
        }
        // Unity's Destroy takes effect at the end of the frame, so the effect call below still
        // runs with this component as its source.
        if (_destroySelfOnImpact)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            enabled = false;
        }

        EffectUtil.PlayEffect(this, DestroyEffect);
    }
    #endregion

    #region eventhandlers
    void OnBonk(BonkInteractionEvent e)
    {
		e.Accept();
        Splode();
    }

    void OnDamage(DamageInteractionEvent e)
    {
        Splode();
    }
    #endregion

    #region monobehaviour
    protected virtual void Start()
    {
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonk);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
    }
    #endregion
}
