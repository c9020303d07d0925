/*
 * Switches an on/off state when a PlayerBonkEvent arrives, bobbing the object up and back and
 * tinting its child renderers with the on or off color. Start records the rest position, registers
 * the bonk handler and gives each child renderer its own copy of its material, so recoloring one
 * button leaves other objects that share that material unchanged. The On setter calls
 * OnStateChange only when the value actually changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;

public class BonkableButton : MonoBehaviour
{
	public bool CanToggleOff;

    [SerializeField]
    private Color _onColor = Color.green;
    [SerializeField]
    private Color _offColor = Color.red;

    [SerializeField]
    private float _tweenDuration = 0.25f;

    [SerializeField]
    private float _tweenDistance = 0.25f;

    [SerializeField]
    private string _bonkEffect = "Bonk Block";

	private List<Renderer> _renderers = new List<Renderer>();

    private bool _on;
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

    private bool _wasOn;
    private Vector3 _initialPosition;

    #region private
    void OnBonk(PlayerBonkEvent e)
    {
        bool bonkResult = true;


        if (CanToggleOff)
        {
            // Since bonkResult is always true, XOR flips the state on each bonk; in the other
            // branch the button only ever turns on, and the On setter ignores later bonks.
            On ^= bonkResult;
        }
        else
        {
            On = bonkResult;
        }
    }


    void OnStateChange()
    {
        if (_wasOn != _on)
        {
            _wasOn = _on;
            Go.to(transform, _tweenDuration, new GoTweenConfig().position(_initialPosition + Vector3.up * _tweenDistance, false).setIterations(2, GoLoopType.PingPong));

            EffectUtil.PlayEffect(this, _bonkEffect);
        }

		foreach(var renderer in _renderers)
		{
			renderer.sharedMaterial.color = _on? _onColor : _offColor;;
		}
    }
    #endregion

    #region monobehaviour
    void Start()
    {
        _initialPosition = transform.position;

        this.RegisterEventHandler<PlayerBonkEvent>(OnBonk);

		foreach(var renderer in this.FindComponentsInChildren<Renderer>())
		{
			renderer.sharedMaterial = new Material(renderer.sharedMaterial);
			_renderers.Add(renderer);
		}
    }
    #endregion
}
