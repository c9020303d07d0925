/*
 * Shows or hides a child object from two flags: _toShow is active only when both On and Visible
 * are true. Changing On reapplies that rule and plays the activate or deactivate effect. Changing
 * Visible only calls OnVisibleChange, which in this class just reapplies the rule. Both setters do
 * nothing when the value is unchanged. Start finds ScaleTo and Animator among the children, then
 * calls OnVisibleChange once so the child matches the serialized flags.
 */
using UnityEngine;
using Playful.SuperLucky.Effects;

public class UIObjectContainer : MonoBehaviour
{
    private Animator _animator;
    /// <summary>
    /// Writing this field directly skips the On setter, so neither the child update nor the effects
    /// run.
    /// </summary>
    public bool _on = false;
    [SerializeField]
    protected GameObject _toShow;

    [SerializeField]
    private string _onDeactivateEffect;
    [SerializeField]
    private string _onActivateEffect;

    private bool _visible = false;


    /// <summary>
    /// Start fills this from the children only when it is still null.
    /// </summary>
    public ScaleTo ScaleToComponent
    {
        get;
        private set;
    }

    public Animator Animator
    {
        get { return _animator; }
    }

    public bool On
    {
        get
        {
            return _on;
        }
        set
        {
            if (_on != value)
            {
                _on = value;
                OnStateChange();
            }
        }
    }

    public bool Visible
    {
        get { return _visible; }
        set { 
            if (_visible != value)
            {
                _visible = value;
                OnVisibleChange();
            }
        }
    }

    protected virtual void OnVisibleChange()
    {
        CheckedDeactivate();
    }

    protected virtual void UpdateVisuals()
    {
    }

    protected virtual void Start()
    {
        if (ScaleToComponent == null)
        {
            ScaleToComponent = GetComponentInChildren<ScaleTo>();
        }

        _animator = GetComponentInChildren<Animator>();

        OnVisibleChange();
        UpdateVisuals();
    }

    protected virtual void OnStateChange()
    {
        CheckedDeactivate();
        DoEffects();
    }

    protected void CheckedDeactivate()
    {
        if (_toShow != null)
        {
            _toShow.SetActive(_on && _visible);
        }
    }

    protected GameObject DoEffects()
    {
        // Effects attach to _toShow when it exists and is active, and to this object otherwise. The return value
        // is null when there is no effect name.
        Transform effectRoot = (_toShow != null && _toShow.activeSelf) ? _toShow.transform : transform;
        
        // The scale-in runs only when the container turns on while it is visible.
        if (_on && ScaleToComponent != null && _visible)
        {
            ScaleToComponent.DoScale(true);
        }

        string effect = _on ? _onActivateEffect : _onDeactivateEffect;

        if (string.IsNullOrEmpty(effect) == false)
        {
            return EffectUtil.PlayEffect(effectRoot, effect);
        }

        return null;
    }
}
