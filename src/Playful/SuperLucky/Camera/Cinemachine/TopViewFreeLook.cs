/*
 * Empty Element subclass marked to run in edit mode, adding no behaviour.
 */
using Cinemachine;
using Playful.SuperLucky.Scripts.EditorHelpers;
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine {
    [ExecuteInEditMode]
    public class TopViewFreeLook : Element
    {
        
    }
}
