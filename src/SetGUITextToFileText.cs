/*
 * On start, fills the assigned GUIText with the string asset that GameDB loads from FilePath.
 */
using UnityEngine;

public class SetGUITextToFileText : MonoBehaviour
{
    public string FilePath;
    public GUIText Text;

    private void Start()
    {
        if (this.Text != null)
        {
            this.Text.text = GameDB.LoadStringAsset(this.FilePath);
        }
    }
}
