/*
 * Activates one randomly chosen GameObject from a list without repeats. Each picked object moves
 * from _enableChoices to _usedObjects until ResetObjects returns them.
 */
namespace Playful.SuperLucky.Startup
{
    using System.Collections.Generic;
    using UnityEngine;

    public class EnableRandomGameObject : MonoBehaviour
    {
        [SerializeField]
        public bool EnableOnStart = true;

        [SerializeField]
        private List<GameObject> _enableChoices = new List<GameObject>();

        private List<GameObject> _usedObjects = new List<GameObject>();

        private void Start()
        {
            if (this.EnableOnStart)
            {
                this.EnableRandomObject();
            }
        }

        public void EnableRandomObject()
        {
            if (_enableChoices.Count > 0)
            {
                // Integer Random.Range excludes the upper bound, so every list entry is equally
                // likely.
                int index = Random.Range(0, _enableChoices.Count);
                var choice = _enableChoices[index];
                // A null pick does nothing this call and stays in the list.
                if (choice != null)
                {
                    choice.SetActive(true);
                    _enableChoices.Remove(choice);
                    _usedObjects.Add(choice);
                }
            }

            // With EnableOnStart set, the component removes itself after any call, including a
            // manual one, so only one object is ever activated.
            if (this.EnableOnStart)
            {
                Destroy(this);
            }
        }

        public void ResetObjects()
        {
            // Iterating backward keeps the remaining indices valid while entries are removed.
            for (int i = _usedObjects.Count - 1; i >= 0; i--)
            {
                var choice = _usedObjects[i];
                _usedObjects.Remove(choice);
                _enableChoices.Add(choice);
            }
        }
    }
}
