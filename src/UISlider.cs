using UnityEngine;
using Playful.Events;

/// <summary>
/// Simple UI slider control for modifying a value between a max and min
/// </summary>
public class UISlider : Element, Playful.SuperLucky.Input.IMouseClickable
{
    /// <summary>
    /// Current value
    /// </summary>
    public float Value;

	/// <summary>
	/// Min allowed value;
	/// </summary>
	public float MinValue;

    /// <summary>
    /// Speed at which the slider indicator moves
    /// </summary>
    public float SlideSpeed = 0.5f;

	/// <summary>
	/// Max allowed value;
	/// </summary>
	public float MaxValue = 1;

    /// <summary>
    /// Interval for rounding slider value. 0 for smooth sliders.
    /// </summary>
    [Tooltip("Interval for rounding slider value. 0 for smooth sliders.")]
    public float Rounding;

    /// <summary>
    /// Effect for when value is increased
    /// </summary>
    public string ValueIncreasedEffect;

    /// <summary>
    /// Effect for when value is decreased
    /// </summary>
    public string ValueDecreasedEffect;

    /// <summary>
    /// Minimum delay between slider sounds
    /// </summary>
    public float MinDelayBetweenSounds = 0.1f;

    /// <summary>
    /// Time from receiving input before allowing another movement (default 0 for smooth sliders)
    /// </summary>
    [Tooltip("Time from receiving input before allowing another movement (default 0 for smooth sliders)")]
    public float InputCooldown;

    /// <summary>
    /// Resets input cooldown after this delay if we haven't received any input.
    /// </summary>
    [Tooltip("Resets input cooldown after this delay if we haven't received any input.")]
    public float InputCooldownResetDelay = 0.1f;

    /// <summary>
    /// Target object to move between min and max
    /// </summary>
    public Transform SliderIndicator;

    /// <summary>
    /// Target collider for mouse input
    /// </summary>
    public GameObject MouseClickable;

    /// <summary>
    /// Minimum position collider for slider
    /// </summary>
    public Transform MinPosition;

    /// <summary>
    /// Maximum position collider for slider
    /// </summary>
    public Transform MaxPosition;

    /// <summary>
    /// Should flip the input (so right is negative)
    /// </summary>
    public bool FlipInput;

    float _lastValue;
    float _lastSoundTime;
    float _lastInputUsedTime;
    float _lastInputTime;
    UIList _upwardsList;

    public void SetValue(float newValue)
    {
        Value = newValue;
        PositionSlider();
    }

    /// <summary>
    /// Sets UIList that we send a hover event to
    /// </summary>
    public void SetListOwner(UIList list)
    {
        _upwardsList = list;
    }

    protected virtual void OnMouseEnterAttempt()
    {
        if (_upwardsList == null)
        {
            // The owning list is looked up only once, and only if SetListOwner was not called
            // first.
            _upwardsList = HelperFunctions.FindComponentUpwards<UIList>(gameObject);
        }
        if (_upwardsList != null)
        {
            _upwardsList.SendEvent(new UISelectAttemptEvent(gameObject));
        }
    }

    protected virtual void OnMouseExitAttempt()
    {

    }

    public void OnClicked(Vector3 mousePosition)
    {
        var sliderCamera = Playful.SuperLucky.Camera.UICamera.Instance.Camera;
        var worldRay = sliderCamera.ScreenPointToRay(mousePosition);

        var hit = new RaycastHit();

        var mouseCollider = GetComponent<Playful.SuperLucky.Input.MouseCollider>();
        // The MouseCollider added in Start is required here; only a hit on its collider changes
        // the value.
        if (mouseCollider.Collider.Raycast(worldRay, out hit, float.MaxValue))
        {
            // The value is a percentage across the length of the MaxPosition - MinPosition
            // based on distance from the margins to the hit point.
            float hitValue = Mathf.Lerp(MinValue, MaxValue, Mathf.InverseLerp(MinPosition.position.x, MaxPosition.position.x, hit.point.x));

            if (Rounding > 0)
            {
                // With Rounding 0.25, a value of 0.8 snaps to 0.75 before clamping.
                hitValue = Mathf.Round(hitValue / Rounding) * Rounding;
            }
            hitValue = Mathf.Clamp(hitValue, MinValue, MaxValue);

            SetValue(hitValue);
        }
    }
        
    public void OnMouseEntered(GameObject enteredObj)
    {
        OnMouseEnterAttempt();
    }

    public void OnMouseExited(GameObject exitedObj)
    {
        OnMouseExitAttempt();
    }

    /// <summary>
    /// Our primary event handler. Use this to move our interactive slider up and down in response to user
    /// input events.
    /// <param name="e">input value</param>
    /// </summary>
    void OnInputAttemptEvent(UIAttemptHorizontalInput e)
    {
        // Seems to be silly, but if you hold a button down and we have a non-zero
        // press cooldown, we can end up treating the second press as a repeat, then
        // spend a few frames timing out before allowing another press.
        _lastInputTime = Time.unscaledTime;

        // Ignore input until the cooldown has passed.
        if (Time.unscaledTime < _lastInputUsedTime + InputCooldown)
        {
            // Cancelling a blocked input keeps it from being handled elsewhere during the
            // cooldown.
            e.Cancel();
            return;
        }

        _lastInputUsedTime = Time.unscaledTime;
        float oldValue = Value;
        float input = e.Input;

        if (FlipInput)
        {
            input = -input;
        }

        if (Rounding > 0)
        {
            // Stepped sliders move one full interval per input regardless of its size, then snap
            // to the grid so values stay multiples of Rounding.
            Value += Mathf.Sign(input) * Rounding;
            Value = Mathf.Round(Value / Rounding) * Rounding;
        }
        else
        {        
            // Smooth sliders move by input times SlideSpeed per second, independent of frame rate
            // and pause.
            Value += input * SlideSpeed * Time.unscaledDeltaTime;
        }

        Value = Mathf.Clamp(Value, MinValue, MaxValue);

        // The event is only consumed when the value changed, so input at an end of the range
        // passes on.
        if (Value != oldValue)
        {
            e.Cancel();
            PositionSlider();
        }
    }

    /// <summary>
    /// Positions the slider indicator according to the slider's current value.
    /// </summary>
    void PositionSlider()
    {
        if (SliderIndicator == null || MinPosition == null || MaxPosition == null)
        {
            return;
        }

        Vector3 minPos = MinPosition.position;
        Vector3 maxPos = MaxPosition.position;

        // MaxValue equal to MinValue divides by zero; Clamp01 then keeps t within 0 to 1 only for
        // finite results.
        float t = Mathf.Clamp01((Value - MinValue) / (MaxValue - MinValue));
        SliderIndicator.position = Vector3.Lerp(minPos, maxPos, t);
    }

    void Update()
    {
        // Reset cooldown state after a delay so we don't look like we are key-mashing the slider.
        if (Time.unscaledTime > _lastInputTime + InputCooldownResetDelay)
        {
            _lastInputTime = _lastInputUsedTime = 0;
        }

        // Sounds are throttled to one per MinDelayBetweenSounds; _lastValue only advances when a
        // sound plays, so a change during the wait is reported afterward.
        if (SliderIndicator != null && _lastValue != Value && Time.unscaledTime > _lastSoundTime + MinDelayBetweenSounds)
        {
            _lastSoundTime = Time.unscaledTime;
            EffectUtil.PlayEffect(SliderIndicator, Value > _lastValue ? ValueIncreasedEffect : ValueDecreasedEffect);

            _lastValue = Value;
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<UIAttemptHorizontalInput>(OnInputAttemptEvent);

        // Added at runtime, so OnClicked must not run before Start.
        gameObject.AddComponent<Playful.SuperLucky.Input.MouseCollider>();
    }

    public Bounds GetSliderBarBounds()
    {
        // The box is centered at zero and 10% larger than the marker span, in world units, for
        // UISelectionHighlight to compare with text bounds.
        return new Bounds(Vector3.zero, (MaxPosition.position - MinPosition.position) * 1.1f);
    }
}
