using TMPro;
using UnityEngine;

/// <summary>
/// A text drawn twice, the second copy offset behind it as a drop shadow; both show the same string.
/// </summary>
public class ShadowText : MonoBehaviour
{
    public TMP_Text Text;
    public TMP_Text Shadow;

    public void SetText(string text)
    {
        if (Text != null) Text.text = text;
        if (Shadow != null) Shadow.text = text;
    }
}
