using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Pickups
{
    /// <summary>
    /// The grip point of a carried object: attaching parents the object so that this point sits
    /// on the holder's attach transform, turned its way.
    /// </summary>
    public class Attachment : MonoBehaviour
    {
        /// <summary>
        /// Attaches the object this point belongs to (its root) to the parent.
        /// </summary>
        public void Attach(Transform parent)
        {
            Attach(transform.root, transform, parent);
        }

        /// <summary>
        /// Parents the object to the parent and moves it so the anchor coincides with the parent.
        /// </summary>
        public static void Attach(Transform attached, Transform anchor, Transform parent)
        {
            if (attached == null || anchor == null || parent == null)
            {
                return;
            }
            if (attached.parent != parent)
            {
                attached.SetParent(parent, true);
            }
            attached.rotation = parent.rotation * Quaternion.Inverse(anchor.rotation) * attached.rotation;
            attached.position += parent.position - anchor.position;
        }
    }
}
