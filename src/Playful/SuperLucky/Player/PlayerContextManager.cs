/*
 * Keeps the registered context interactors ordered by priority and lets only the top valid one be
 * interacted with. A repeated job refreshes each interactor's cached squared distance from this
 * object's position and re-sorts the list. CanInteractWith therefore answers from the order of the
 * last refresh rather than the current frame.
 */
namespace Playful.SuperLucky.Player
{
    using System;
    using System.Collections.Generic;
    using Gameplay.Context;
    using UnityEngine;

    public class PlayerContextManager : MonoBehaviour
    {
        // The list of registered context objects.  This list will be sorted in array index 0-X order to provide distance prioritization.
        private List<ContextInteractor> _registeredContextObjects = new List<ContextInteractor>();

        private void Start()
        {
            DelayedWork.AddRepeated(new DelayedWorkAction(this, () => UpdateContextDistances(), null), 10);
        }

        public void AddContext(ContextInteractor ci)
        {
            // Duplicates are ignored, so each interactor appears in the list once.
            if(_registeredContextObjects.Contains(ci))
            {
                return;
            }

            _registeredContextObjects.Add(ci);
        }

        public void RemoveContext(ContextInteractor ci)
        {
            _registeredContextObjects.Remove(ci);
        }

        public bool CanInteractWith(ContextInteractor ci)
        {
            // Interactors that were never registered are not arbitrated and always pass.
            if(!_registeredContextObjects.Contains(ci))
            {
                return true;
            }

            // Fail safe to remove invalid targets
            _registeredContextObjects.RemoveAll((x) => { return x == null; });

            // Returns at the first active, valid entry, giving true only if that entry is ci. If
            // every entry is skipped, ci passes too.
            for(int i = 0; i < _registeredContextObjects.Count; ++i)
            {
                ContextInteractor otherCI = _registeredContextObjects[i];

                if(!otherCI.gameObject.activeInHierarchy || !otherCI.IsValid)
                {
                    continue;
                }

                return ci == otherCI;
            }

            return true;
        }

        /// <summary>
        /// Interactors without a speaker sort before those with one, and within each group the
        /// smaller squared distance comes first. Example: A without a speaker at 25 and B with a
        /// speaker at 4 orders A before B.
        /// </summary>
        private int CompareContextInteractor(ContextInteractor a, ContextInteractor b)
        {
            if(a.HasSpeaker)
            {
                if(b.HasSpeaker)
                {
                    return a.CachedSquareDistanceToPlayer.CompareTo(b.CachedSquareDistanceToPlayer);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if(b.HasSpeaker)
                {
                    return -1;
                }
                else
                {
                    return a.CachedSquareDistanceToPlayer.CompareTo(b.CachedSquareDistanceToPlayer);
                }
            }
        }

        private void UpdateContextDistances()
        {
            // Remove all empty
            _registeredContextObjects.RemoveAll((x) => { return x == null; });

            Vector3 playerPos = transform.position;

            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for(int i = _registeredContextObjects.Count - 1; i >= 0; --i)
            {
                ContextInteractor ci = _registeredContextObjects[i];

                if(ci == null)
                {
                    _registeredContextObjects.RemoveAt(i);
                    continue;
                }

                // Update
                ci.UpdateDistanceToPlayer(playerPos);
            }

            _registeredContextObjects.Sort(CompareContextInteractor);
        }
    }
}
