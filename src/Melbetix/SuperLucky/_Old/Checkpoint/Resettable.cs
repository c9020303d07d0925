/*
 * Gives a scene object a position-based ID and registers it with CheckpointManager on Awake. Once
 * the object is flagged destroyed, it removes its GameObject, so the manager can keep destroyed
 * objects gone across reloads.
 */
using System;
using UnityEngine;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.Unity;
using Playful.Unity.Debug;

namespace Playful.SuperLucky._Old.Checkpoint {

    public class Resettable : Element
    {
        private string _id;
        /// <summary>
        /// Built on first read and then cached, so it reflects the name and position at that
        /// moment. Two objects with the same name and rounded position share an ID and one registry
        /// entry.
        /// </summary>
        public string ID
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    _id = CreateID(name, transform.position);
                }

                return _id;
            }
        }

        public int SceneID { get; private set; }
        public bool Destroyed { get; private set; }

        public void MarkDestroyed()
        {
            Destroyed = true;
        }

        public static string CreateID(string objectName, Vector3 position)
        {
            // Each axis is rounded to two decimals: x = 1.234 becomes 123.4, then 123, then 1.23.
            // Small placement differences therefore map to one ID, and the level name is part of
            // the ID.
            position *= 100;
            position.x = (float)Math.Round(position.x);
            position.y = (float)Math.Round(position.y);
            position.z = (float)Math.Round(position.z);
            position /= 100;

            return string.Format("{0}-{1}-@-{2}", GameScenesInterface.PersistentLevelName, objectName, position);
        }

        public static void SetDestroyed(Component comp)
        {
            Resettable resettable = comp.GetComponent<Resettable>();
            if (resettable != null)
            {
                resettable.Destroyed = true;
            }
        }

        protected virtual void Awake()
        {
            // A disabled component never registers, so the manager keeps no state for it.
            if (!enabled)
                return;

            SceneID = GameScenesInterface.LoadedLevelIndex;
            CheckpointManager.Register(this);
        }

        private void OnDestroy()
        {
            Destroyed = true;
        }

        private void Update()
        {
            if (Destroyed)
            {
                // A flagged Trinket with IgnorePermanence stays alive and has its flag cleared;
                // any other flagged object is destroyed.
                Trinket trinket = GetComponent<Trinket>();
                if (trinket != null && trinket.IgnorePermanence == true)
                {
                    Destroyed = false;
                    return;
                }
                
                Destroy(gameObject);
            }
        }
    }

}
