/*
 * Changes a trinket's look and reward once its collection ID has already been collected, according
 * to the level stats. CheckForReplacement looks up the ID and switches the two optional marker
 * objects to match. When the ID is found, it calls ReplaceEffect to swap the renderer's material
 * and the Trinket's reward data. The check runs at Start when _replaceOnStart is set, and whenever
 * SetItemId assigns a new ID.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Trinkets
{
    public class RememberTrinketCollection : MonoBehaviour 
    {
        [SerializeField] private string                _collectionID;
        [SerializeField] private Renderer              _targetRenderer;
        [SerializeField] private Material              _replacementMaterial;
        [SerializeField] private GameObject            _beActiveIfNotCollected;
        [SerializeField] private GameObject            _beActiveIfAlreadyCollected;
        [SerializeField] private TrinketRewardData     _newRewardData;
        [SerializeField] private bool                  _replaceOnStart = true;

        private void CheckForReplacement()
        {
            var beenCollected = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(_collectionID);

            // Each marker is set both ways, so a second check with a different ID can switch them
            // back.
            if (_beActiveIfNotCollected != null) _beActiveIfNotCollected.SetActive(!beenCollected);
            if (_beActiveIfAlreadyCollected != null) _beActiveIfAlreadyCollected.SetActive(beenCollected);
            
            if (beenCollected) ReplaceEffect();
        }

        /// <summary>
        /// The check runs at once with the new ID, whatever _replaceOnStart says.
        /// </summary>
        public void SetItemId(string itemId)
        {
            _collectionID = itemId;
            CheckForReplacement();
        }

        private void ReplaceEffect()
        {
            // Nothing here is undone when a later check finds the item not collected, so the
            // material and reward swap is one-way for this instance.
            if (_targetRenderer != null)
            {
                // Apply the replacement material
                _targetRenderer.sharedMaterial = _replacementMaterial;
                
                // Update the controller to treat the new replacement material as the 
                // canonical original material for runtime behavior
                MaterialInstanceController.EnsureController(_targetRenderer, null)
                    .ReplaceOriginalMaterial(_replacementMaterial);
            }

            if (_newRewardData != null)
            {
                Trinket trinket = GetComponent<Trinket>();
                // Only a Trinket on this same GameObject receives the new reward data.
                if (trinket != null) trinket.SetRewardData(_newRewardData);
            }
        }

        // Use this for initialization
        private void Start()
        {
            if (_replaceOnStart) CheckForReplacement();
        }
    }
}
