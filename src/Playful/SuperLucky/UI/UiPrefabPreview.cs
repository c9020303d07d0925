using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Shows a copy of a prefab under this object as a preview (the monster a spawner will make).
    /// The copy is only looked at, so its scripts are turned off; another prefab replaces it.
    /// </summary>
    public class UiPrefabPreview : MonoBehaviour
    {
        private GameObject _prefab;
        private GameObject _preview;

        public GameObject GetPrefabToPreview()
        {
            return _prefab;
        }

        public void SetPreviewPrefab(GameObject prefab)
        {
            if (prefab == _prefab)
                return;
            _prefab = prefab;
            if (_preview != null)
                Destroy(_preview);
            _preview = null;
            if (prefab == null)
                return;
            _preview = Instantiate(prefab, transform, false);
            foreach (MonoBehaviour behaviour in _preview.GetComponentsInChildren<MonoBehaviour>(true))
                behaviour.enabled = false;
        }
    }
}
