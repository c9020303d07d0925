/*
 * Every frame, also in edit mode, publishes this object's world height as the global shader float
 * _BiomGroundLevel.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [ExecuteInEditMode]
    public class SetShaderGroundLevel : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {
            Shader.SetGlobalFloat("_BiomGroundLevel", transform.position.y);
        }
    }
}
