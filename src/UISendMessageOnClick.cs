using UnityEngine;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;

/// <summary>
/// Sends a message upwards to the containing objects when clicked.
/// </summary>
public class UISendMessageOnClick : UIButton 
{
    /// <summary>
    /// Message to send to containing object, also can be listened for locally.
    /// </summary>
    public string Message;

    protected override void OnClick()
    {
        // No receiver is required, so a message with no handler is dropped without an error.
        SendMessageUpwards(Message, SendMessageOptions.DontRequireReceiver);
    }
}
