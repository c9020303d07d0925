using UnityEngine;
using TMPro;

/// <summary>
/// Just wraps a TextMeshPro reference.
/// </summary>
public class UITextProxy : MonoBehaviour
{
    /// <summary>
    /// Reference to the TextMeshPro implementation of the text we would
    /// like to display.
    /// </summary>
    public TextMeshPro TextController;

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
        get
        {
            if (TextController != null)
            {
                return TextController.text;
            }
            // Returns null when no TextMeshPro is assigned; setting is then ignored.
            return null;
        }

        set
        {
            if (TextController != null)
            {
                TextController.text = value;
            }
        }
    }
}
