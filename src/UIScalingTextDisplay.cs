using TMPro;
using UnityEngine;

/// <summary>
/// Shows a string on the texts below it and pops them larger for a moment when DoScale is called.
/// </summary>
public class UIScalingTextDisplay : MonoBehaviour
{
    public float ScaleAmount = 1.5f;
    public float ScaleDuration = 0.25f;

    private Vector3 _restScale;
    private float _scaleTimeLeft;

    public string Text
    {
        get
        {
            TMP_Text first = GetComponentInChildren<TMP_Text>(true);
            return first != null ? first.text : string.Empty;
        }
        set
        {
            foreach (TMP_Text text in GetComponentsInChildren<TMP_Text>(true))
                text.text = value;
        }
    }

    private void Awake()
    {
        _restScale = transform.localScale;
    }

    /// <summary>
    /// Jumps to ScaleAmount times the rest scale and shrinks back over ScaleDuration.
    /// </summary>
    public void DoScale()
    {
        _scaleTimeLeft = ScaleDuration;
        transform.localScale = _restScale * ScaleAmount;
    }

    private void Update()
    {
        if (_scaleTimeLeft <= 0f)
            return;
        _scaleTimeLeft -= Time.deltaTime;
        float t = ScaleDuration > 0f ? Mathf.Clamp01(1f - _scaleTimeLeft / ScaleDuration) : 1f;
        transform.localScale = Vector3.Lerp(_restScale * ScaleAmount, _restScale, t);
    }
}
