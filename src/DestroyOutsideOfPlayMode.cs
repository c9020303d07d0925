/*
 * With ExecuteInEditMode, Start also runs in the editor, so this destroys its game object at once
 * there and does nothing in play mode.
 */
using UnityEngine;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Extensions;

[ExecuteInEditMode]
public class DestroyOutsideOfPlayMode : MonoBehaviour
{
    void Start()
    {
		if(Application.isPlaying == false)
			DestroyImmediate(gameObject);
    }
}
