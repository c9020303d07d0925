/*
 * Detaches model parts from an NPC as its health falls. On each TookDamageEvent, every NpcParts
 * entry whose threshold is at or above current health hides its attached model. It then spawns the
 * loose replacement at the NPC's position with the hidden part's rotation and gives it an enabled
 * capsule collider that ignores the player's colliders and the NPC's own. The entry is then
 * removed from the list, so each part drops only once.
 */
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    [RequireComponent(typeof(CharacterHealth))]
    public class NpcDropPartResponse : Element
    {
        [System.Serializable]
        public struct NpcPart
        {
            public GameObject DisablePart;
            public GameObject SpawnPart;
            /// <summary>
            /// A part drops once current health is less than or equal to this value; e.g. with 3,
            /// health going from 4 to 3 drops it.
            /// </summary>
            public int HealthRequiredToDrop;

            public NpcPart(GameObject spawnPart, GameObject disablePart, int healthRequiredToDrop)
            {
                SpawnPart = spawnPart;
                DisablePart = disablePart;
                HealthRequiredToDrop = healthRequiredToDrop;
            }
        }

        public List<NpcPart> NpcParts = new List<NpcPart>();

        private void Start()
        {
            Events.RegisterEventHandler<TookDamageEvent>(DropPart);
        }

        private void DropPart(TookDamageEvent e)
        {
            for (int i = 0; i < NpcParts.Count; i++)
            {
                NpcPart npcPart = NpcParts[i];
                if (e.CurrentNpcHealth <= npcPart.HealthRequiredToDrop)
                {
                    //disable model
                    if (npcPart.DisablePart != null)
                    {
                        npcPart.DisablePart.SetActive(false);
                    }
                    // spawn detatched part

                    if (npcPart.SpawnPart != null)
                    {
                        GameObject spawnedPart = Instantiate(npcPart.SpawnPart, transform.position,
                            npcPart.DisablePart != null
                                ? npcPart.DisablePart.transform.rotation
                                : Quaternion.identity);

                        // A capsule collider is obtained on the spawned part and switched on even
                        // if the prefab has it disabled.
                        CapsuleCollider npcPartCollider = spawnedPart.EnsureComponent<CapsuleCollider>();
                        npcPartCollider.enabled = true;

                        //make sure the npc dropping this part never hits the part
                        Collider collider = GetComponent<Collider>();
                        if (npcPartCollider != null)
                        {
                            UnityEngine.Physics.IgnoreCollision(npcPartCollider, PlayerController.Instance.Collider);
                            UnityEngine.Physics.IgnoreCollision(npcPartCollider, PlayerController.Instance.BodyCollider);
                        }
                        if (collider != null)
                        {
                            UnityEngine.Physics.IgnoreCollision(npcPartCollider, collider);
                        }
                    }

                    // Removing during the loop shifts the next entry into slot i, so the index
                    // steps back to avoid skipping it.
                    NpcParts.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
