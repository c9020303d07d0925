/*
 * Turns a list of objects on while at least one object carrying a given component type is inside
 * this trigger, and off again when the last one leaves or is destroyed. OnTriggerEnter and
 * OnTriggerExit maintain the in-range list and _shouldActivate. Update prunes destroyed entries
 * and changes the objects' active states only when the wanted state differs from _isActivated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class ActivateObjectWhileProximity : MonoBehaviour
    {
        bool _isActivated;

        bool _shouldActivate;
        [Tooltip("When an object that contains this type enters the trigger, the list of objects will be activated")]
        [SerializeField] System.Type _typeThatCausesActivation = typeof(NPCElement);
        List<GameObject> _objectsInRange = new List<GameObject>();
        [SerializeField] List<GameObject> _objectsToActivate = new List<GameObject>();

        void Update()
        {
            // in the event these have been destroyed, remove them from the list
            for (int i = 0; i < _objectsInRange.Count; i++)
            {
                // Destroyed objects compare equal to null, and they are pruned here because
                // otherwise they leave the list only through OnTriggerExit.
                GameObject go = _objectsInRange[i];

                if (go == null) 
                {
                    _objectsInRange.RemoveAt(i);
                }
            }

            if (_objectsInRange.Count == 0)
            {
                _shouldActivate = false;
            }

            // Objects are toggled only on a change of state, so active states changed elsewhere
            // between changes are left alone.
            if (!_isActivated && _shouldActivate)
            {
                foreach (GameObject go in _objectsToActivate)
                {
                    go.SetActive(true);
                }
                _isActivated = true;
            }
            else if(_isActivated && !_shouldActivate)
            {
                foreach (GameObject go in _objectsToActivate)
                {
                    go.SetActive(false);
                }
                _isActivated = false;
            }
        }

        void OnTriggerExit(Collider col)
        {
            // Objects that were never counted, such as ones without the component, are ignored on
            // exit.
            if (!_objectsInRange.Contains(col.gameObject))
            {
                return;
            }

            _objectsInRange.Remove(col.gameObject);

            if(_objectsInRange.Count == 0)
            {
                _shouldActivate = false;
            }
        }

        void OnTriggerEnter(Collider col)
        {
            // Each GameObject is counted once, even if more than one of its colliders enters.
            if(_objectsInRange.Contains(col.gameObject))
            {
                return;
            }

            if (col.gameObject.GetComponent(_typeThatCausesActivation))
            {
                _objectsInRange.Add(col.gameObject);
                _shouldActivate = true;
            }
        }
    }
}
