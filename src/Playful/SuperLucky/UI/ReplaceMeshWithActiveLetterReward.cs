/*
 * At Start, swaps this object's mesh for the static active letter reward mesh; with no MeshFilter
 * nothing changes.
 */
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class ReplaceMeshWithActiveLetterReward : MonoBehaviour
    {
        void Start()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null)
            {
                mf.mesh = UiLuckyLetterPopupDisplay.ActiveLetterRewardMesh;
            }
        }
    }
}
