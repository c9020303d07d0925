/*
 * Stores a GameObject reference and nothing more; the empty AddComponentMenu path hides it from
 * the Add Component menu.
 */
using UnityEngine;


namespace Playful.SuperLucky.Utilities
{
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class SelectParentInstead : MonoBehaviour
    {
        [SerializeField]
        private GameObject _objectToSelect;

        public GameObject ObjectToSelect
        {
            get { return _objectToSelect; }
        }

        public void SetSelectionTarget(GameObject target)
        {
            _objectToSelect = target;
        }
    }
}
