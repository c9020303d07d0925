using UnityEngine;

namespace SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// Marks where the player sent a companion: one indicator object, made from IndicatorPrefab (or
    /// left empty), placed at the aimed point until it is taken away.
    /// </summary>
    public class CompanionTargetVisualIndicator : MonoBehaviour
    {
        public GameObject IndicatorPrefab;

        private GameObject _indicator;

        public GameObject Indicator
        {
            get { return _indicator; }
        }

        public void PutCompanionTargetIndicator(Vector3 position)
        {
            if (_indicator == null)
                _indicator = IndicatorPrefab != null ? Instantiate(IndicatorPrefab) : new GameObject("CompanionTargetIndicator");
            _indicator.transform.position = position;
        }

        public void DestroyCompanionTargetIndicator()
        {
            if (_indicator != null)
                Destroy(_indicator);
            _indicator = null;
        }
    }
}
