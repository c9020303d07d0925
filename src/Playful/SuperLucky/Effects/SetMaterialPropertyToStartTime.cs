/*
 * At Start, stamps seconds since level load into the named float of every instanced material on
 * the listed renderers, marking when this object started.
 */
using UnityEngine;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Effects
{
    public class SetMaterialPropertyToStartTime : MonoBehaviour
    {
        [SerializeField]
        public string PropertyName;

        [SerializeField]
        private Renderer[] _renderersAffected;

        void Start()
        {
            for (int i = 0; i < _renderersAffected.Length; i++)
            {
                Material[] mats = MaterialInstanceController.RequestInstancedMaterials(this, _renderersAffected[i]);
                // Renderers for which no instanced materials are returned are skipped.
                if (mats == null)
                {
                    continue;
                }

                for (int j = 0; j < mats.Length; j++)
                {
                    mats[j].SetFloat(PropertyName, Time.timeSinceLevelLoad);
                }
            }
        }
    }
}
