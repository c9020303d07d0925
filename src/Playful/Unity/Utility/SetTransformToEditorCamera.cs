/*
 * Exposes an ActiveUpdate flag, and ExecuteInEditMode makes the component also run in the editor.
 */
using UnityEngine;

namespace Playful.Unity.Utility
{
    [ExecuteInEditMode]
    public class SetTransformToEditorCamera : MonoBehaviour
    {
        public  bool    ActiveUpdate;

        public SetTransformToEditorCamera()
        {

        }
    }
}
