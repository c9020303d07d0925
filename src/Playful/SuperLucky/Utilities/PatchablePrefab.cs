/*
 * On Awake, the serialized _id, a project-relative prefab path, selects which in-place changes to
 * make to this instance, and an empty or unmatched id changes nothing. For the listed ambient
 * creatures, combat and movement components are removed. They also get sound and effect overrides,
 * a configured PassiveWildlifeAnimator, a burrow trigger child and the passive wildlife enemy
 * type. Pollen gets only the layer, the overrides and the burrow child. Two firefly prefabs have
 * one descendant stripped and given visuals loaded from Resources, and the foxhole gateway
 * rewrites timeline blackboard strings in one hub level.
 */
using UnityEngine;


namespace Playful.SuperLucky.Utilities
{
    public class PatchablePrefab : MonoBehaviour
    {
        /// <summary>
        /// Effect name that EffectOverride maps to TailSwipe on every processed creature and on
        /// Pollen.
        /// </summary>
        const string PassiveWildlifeImpactEffect = "Player/ImpactPassiveWildlife";
        // The ID (the project relative path to the prefab) for this prefab.
        [SerializeField]
        string _id;

        private void Awake()
        {
            if (string.IsNullOrEmpty(_id))
                return;

            // Matching compares the whole path exactly and is case-sensitive.
            switch (_id)
            {
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Armadillo.prefab":
                    // The two flags are canBounce and canSpin for the animator; this case and the
                    // ones down to Wriggy allow both.
                    FixAmbientCreature(gameObject, true, true, "Crit_Armadillo_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/BeetleBlack.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_RhinoBeetle_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Chick.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Chicky_Small_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Chicken.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Chicken_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Crab.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Crab_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/FlappingPerchBird.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Owl_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/HermitCrab.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Crab_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Hopper.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Froggies_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/MouseBrown.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Mouse_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/MouseGrey.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Mouse_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Seagull.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Seagull_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/SmallBee.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Bee_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Snail.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Snail_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Wriggy.prefab":
                    FixAmbientCreature(gameObject, true, true, "Crit_Wriggy_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Moth.prefab":
                    // Moth, Bat and Butterfly pass canBounce false, so only spin is enabled for
                    // them.
                    FixAmbientCreature(gameObject, false, true, "Crit_Moth_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Bat.prefab":
                    FixAmbientCreature(gameObject, false, true, "Crit_Bat_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Butterfly.prefab":
                    FixAmbientCreature(gameObject, false, true, "Crit_Butterfly_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Bunny.prefab":
                    // Both bunny prefabs pass canSpin false, so only bounce is enabled.
                    FixAmbientCreature(gameObject, true, false, "Crit_Bunny_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/BunnyTutorial.prefab":
                    FixAmbientCreature(gameObject, true, false, "Crit_Bunny_Tutorial_Vox_Hit");
                    break;
                case "Assets/SuperLucky/Prefabs/Characters/Ambient/Pollen.prefab":
                    // Pollen takes a separate path: it gets no animator, no SharedTriggerable
                    // sound clearing and no enemy type change.
                    FixAmbientCreaturePollen(gameObject);
                    break;

                case "Assets/SuperLucky/Scenes/worlds/Chapter 02/VV_FoggyBottomTrio/prefabs/VV_FireFly.prefab":
                    // Depth 2 with no sibling indices walks GetChild(0) twice, so the first child
                    // of the root's first child is stripped and becomes the parent of the
                    // replacement.
                    GutChildGameObjectAndMakeItAParent(transform, "Prefabs/VV_FireFly_NSP1_Visuals_Replacement", 2);
                    break;
                case "Assets/SuperLucky/Bundles/AlwaysLoaded/Effects/fx_FireflySmall.prefab":
                    // Depth 0 skips the walk, so the object stripped is this prefab's root itself.
                    GutChildGameObjectAndMakeItAParent(transform, "Prefabs/fx_FireflySmall_NSP1_Visual_Replacement", 0);
                    break;
                case "Assets/SuperLucky/Prefabs/Interactables/LevelGatewayFoxhole.prefab":
                    FixFoxholeBossDoorLogic(transform);
                    break;
            }
        }

        /// <summary>
        /// Removes only the first component of type T, if there is one. Destroy is deferred to the
        /// end of the frame, so the component still exists for the rest of this Awake.
        /// </summary>
        static void DestroyComponent<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
                return;

            Destroy(component);
        }

        static void ClearPlayerCollision(GameObject go)
        {
            // Changes the layer of this one object only; its children keep their layers.
            go.layer = LayerMask.NameToLayer("NoPlayerCollision");
        }

        /// <summary>
        /// Uses HelperFunctions.EnsureComponent for both override components. The TailSwipe event
        /// is mapped to the generic critter impact sound and to PassiveWildlifeImpactEffect.
        /// </summary>
        static void ApplyAmbientCreatureSoundOverride(GameObject go)
        {
            // Replace Wilhelm scream with generic animal sound.
            var soundOverride = HelperFunctions.EnsureComponent<SoundOverride>(go);
            soundOverride.AddOverride(SoundEventType.TailSwipe, "Critter_Impact_Global");
            var effectOverride = HelperFunctions.EnsureComponent<EffectOverride>(go);
            effectOverride.AddOverride(EffectEventType.TailSwipe, PassiveWildlifeImpactEffect);
        }

        /// <summary>
        /// Each call creates a new BurrowInteraction child with a BurrowInteractable and a trigger
        /// sphere. Nothing checks for an earlier one, so calling it twice on an object gives two
        /// children.
        /// </summary>
        static void AddBurrowInteractionComponents(GameObject go)
        {
            // The burrow interaction is at the same position as the gameObject,
            // and it won't be rotated by bounce or spin.

            // Create the game object where the burrow interaction will lie.
            var burrowInteractionObject = new GameObject("BurrowInteraction");
            // Set explicitly so the child does not share the NoPlayerCollision layer given to the
            // creature root.
            burrowInteractionObject.layer = LayerMask.NameToLayer("Default");
            // Assigning parent keeps the world pose, so the next three lines reset the local
            // values to sit exactly on the parent's origin, rotation and scale.
            burrowInteractionObject.transform.parent = go.transform;
            burrowInteractionObject.transform.localPosition = Vector3.zero;
            burrowInteractionObject.transform.localRotation = Quaternion.identity;
            burrowInteractionObject.transform.localScale = Vector3.one;

            // Add the burrow interaction components.
            var burrowInteraction = burrowInteractionObject.AddComponent<Gameplay.Burrow.BurrowInteractable>();
            burrowInteraction.InitializeStimuli(true,
                true,
                true,
                false,
                true,
                false,
                false,
                1f,
                false);
            // Radius 1 is in local units, so the trigger scales with the creature.
            var trigger = burrowInteractionObject.AddComponent<SphereCollider>();
            trigger.radius = 1f;
            trigger.isTrigger = true;
        }

        /// <summary>
        /// Applied to the creature root and to its first child collider object. It sets the layer,
        /// removes the stun, knockback, health-damage, bounce, swipe-force, movement-sound and
        /// FaceUpright components where present, and then adds the overrides.
        /// </summary>
        static void FixAmbientCreatureComponents(GameObject go)
        {
            ClearPlayerCollision(go);

            DestroyComponent<Gameplay.Npc.Modifiers.NpcStunnedDamageResponse>(go);
            DestroyComponent<Gameplay.Npc.Modifiers.NpcKnockbackResponse>(go);
            DestroyComponent<Gameplay.Npc.Modifiers.NpcReduceHealthDamageResponse>(go);
            DestroyComponent<Interactions.BounceInteractionReceiver>(go);
            DestroyComponent<Gameplay.Physics.ApplyForceOnPlayerSwipe>(go);
            DestroyComponent<PlaySoundsForMovement>(go);
            DestroyComponent<FaceUpright>(go);

            ApplyAmbientCreatureSoundOverride(go);
        }

        /// <summary>
        /// Unlike FixAmbientCreature, no components are removed here. The root and its first child
        /// collider object get only the layer and the overrides, and the burrow child is added
        /// once, on the root.
        /// </summary>
        static void FixAmbientCreaturePollen(GameObject go)
        {
            ClearPlayerCollision(go);

            ApplyAmbientCreatureSoundOverride(go);
            // GetComponentInChildren checks the root first, so if the root has its own collider
            // the child branch is skipped and only the root is changed.
            Collider triggerCollider = go.GetComponentInChildren<Collider>();
            if (triggerCollider != null && triggerCollider.gameObject != go)
            {
                ClearPlayerCollision(triggerCollider.gameObject);
                ApplyAmbientCreatureSoundOverride(triggerCollider.gameObject);
            }

            AddBurrowInteractionComponents(go);
        }

        /// <summary>
        /// Every caller in Awake passes all arguments. The burrow child is added after the collider
        /// search, so its new SphereCollider cannot be picked up as the child collider and
        /// stripped.
        /// </summary>
        static void FixAmbientCreature(GameObject go, bool canBounce = true, bool canSpin = true, string hitSoundName = null)
        {
            FixAmbientCreatureComponents(go);
            Collider triggerCollider = go.GetComponentInChildren<Collider>();
            if (triggerCollider != null && triggerCollider.gameObject != go)
            {                            
                FixAmbientCreatureComponents(triggerCollider.gameObject);
            }

            // The animator obtained through EnsureComponent takes this case's bounce, spin and hit
            // sound settings.
            var passiveWildlifeAnimator = HelperFunctions.EnsureComponent<Animators.PassiveWildlifeAnimator>(go);
            passiveWildlifeAnimator.Configure(canBounce: canBounce, canSpin: canSpin, hitSoundName: hitSoundName);

            AddBurrowInteractionComponents(go);

            // Remove the playing sound when triggered since we already have the hit sound as a OnCollidedWithPlayer (or similar, depending on the animation) event.
            var sharedTriggerables = go.GetComponents<Unity.Events.SharedTriggerable>();
            // Only SharedTriggerables on the root are checked. Those whose Reaction is PlaySound
            // have their sound reaction cleared, and the rest are left alone.
            if (sharedTriggerables != null)
            {
                for (int i = sharedTriggerables.Length - 1; i >= 0; --i)
                {
                    var triggerable = sharedTriggerables[i];
                    if (triggerable.Reaction != Unity.Events.SharedTriggerable.ReactionType.PlaySound)
                        continue;

                    triggerable.ClearSoundReaction();
                }
            }

            // Make sure the NPC is passive wildlife.
            NPCElement npc = go.GetComponent<NPCElement>();
            // Only an NPCElement on the root is switched to PassiveWildlife.
            if (npc != null)
            {
                npc.SetEnemyType(NPCElement.EnemyType.PassiveWildlife);
            }
        }

        /// <summary>
        /// Loads newChildPrefabFilename from Resources and instantiates it. It then walks
        /// newChildLineageDepth levels down from parent and strips every component and descendant
        /// of the object it reaches. Finally it parents the new instance there. A null parent or a
        /// failed load leaves the hierarchy untouched.
        /// </summary>
        static void GutChildGameObjectAndMakeItAParent(Transform parent, string newChildPrefabFilename, int newChildLineageDepth, int[] siblingIndexAry = null)
        {
            if (parent == null)
                return;

            // Load resource and instantiate it.
            GameObject newChildPrefab = Resources.Load<GameObject>(newChildPrefabFilename);
            if (newChildPrefab != null)
            {
                GameObject newChild = Instantiate(newChildPrefab);
                if (newChild != null)
                {
                    // Find the first child parent based on parent.GetChild(0)... as many times as needed to get to newChildLineageDepth levels.
                    GameObject oldChildToBeGutted = null;
                    Transform curChild = parent;
                    if (newChildLineageDepth > 0)
                    {
                        for (int i = 0; i < newChildLineageDepth; ++i)
                        {
                            // The index for each level comes from siblingIndexAry, or 0 when the
                            // array is null or too short; depth 2 with {1} visits
                            // parent.GetChild(1).GetChild(0).
                            int childIndexToUse = (siblingIndexAry != null && siblingIndexAry.Length > i) ? siblingIndexAry[i] : 0;
                            curChild = curChild.GetChild(childIndexToUse);
                            if (curChild == null)
                                return;
                        }
                    }
                    oldChildToBeGutted = curChild.gameObject;

                    // Destroy all components on the old child.
                    Component[] components = oldChildToBeGutted.GetComponents(typeof(Component));
                    for (int i = components.Length - 1; i >= 0; --i)
                    {
                        Destroy(components[i]);
                    }

                    // Reset the rotation of the child.
                    oldChildToBeGutted.transform.localRotation = Quaternion.identity;
                    // Local position is kept, so the replacement appears where the old object was.
                    oldChildToBeGutted.transform.localScale = Vector3.one;

                    // Clear old child's entire lineage of all children marked for destruction.
                    Transform[] oldChildLineage = oldChildToBeGutted.transform.GetComponentsInChildren<Transform>(true);
                    // Includes inactive descendants. The list is taken before the new child is
                    // attached, so the replacement is never in it, and the object itself is
                    // skipped.
                    for (int i = oldChildLineage.Length - 1; i >= 0; --i)
                    {
                        if (oldChildLineage[i] != oldChildToBeGutted.transform)
                        {
                            Destroy(oldChildLineage[i].gameObject);
                        }
                    }

                    // Set the new child's parent.
                    newChild.transform.parent = oldChildToBeGutted.transform;
                    // Parenting through transform.parent keeps the world pose, so the local values
                    // are reset to place the instance at the stripped object's origin.
                    newChild.transform.localPosition = Vector3.zero;
                    newChild.transform.localRotation = Quaternion.identity;
                    newChild.transform.localScale = Vector3.one;
                    // Only the new root takes the stripped object's layer; its own children keep
                    // theirs.
                    newChild.layer = oldChildToBeGutted.layer;
                }
            }
        }

        /// <summary>
        /// Acts only when PersistentLevelName equals the hub name exactly. It expects the
        /// BossDoorChecker to be child index 7 of the gateway root.
        /// </summary>
        static void FixFoxholeBossDoorLogic(Transform transform)
        {
            if (transform == null)
                return;

            if (Global.GameScenesInterface.PersistentLevelName == "Chapter04_Hub_MostlyGhostly")
            {
                // Get the BossDoorChecker game object.
                Transform bossDoorCheckerTransform = transform.GetChild(7);
                if (bossDoorCheckerTransform != null)
                {
                    // Get the TimelineSequence component on that.
                    Sequences.TimelineSequence timelineSequence = bossDoorCheckerTransform.GetComponent<Sequences.TimelineSequence>();
                    if (timelineSequence != null)
                    {
                        // Call the HackReplaceAllBlackboardStrings method to replace Skyworld_BossDoor_Opened with Hauntingham_BossDoor_Opened.
                        timelineSequence.HackReplaceAllBlackboardStrings("Skyworld_BossDoor_Opened", "Hauntingham_BossDoor_Opened");
                    }
                }
            }
        }
    }
}
