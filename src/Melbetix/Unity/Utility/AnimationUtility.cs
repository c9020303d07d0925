/*
 * Gives a broken skinned mesh renderer another renderer's mesh and skeleton layout.
 * RepairPlayerSkinnedMesh finds a "BoneRoot" under each renderer's parent, has AddMissingChildren
 * copy any absent transforms into the broken hierarchy, and then remaps the bones by name before
 * swapping the mesh.
 */
using UnityEngine;
using Playful;
using Playful.Unity.Debug;

namespace Playful.Unity.Utility {
    public static class AnimationUtility {
        /// <summary>
        /// Nothing shown assigns this, so bone poses are copied whenever a bone is found.
        /// </summary>
        private static bool moveBones = true;

        public static void RepairPlayerSkinnedMesh(SkinnedMeshRenderer updatedSkin, SkinnedMeshRenderer brokenSkin) {
            Transform[] freshBones = new Transform[updatedSkin.bones.Length];
            Transform oldTransform = brokenSkin.transform.parent.Find("BoneRoot");
            Transform newTransform = updatedSkin.transform.parent.Find("BoneRoot");

            if(oldTransform == null) {
                DebugPlayful.LogError("Can't find player's boneroot. Not a child of " + HelperFunctions.TopLevelParent(brokenSkin.transform).name);
                return;
            }
            if (newTransform == null) {
                DebugPlayful.LogError("Can't find new mesh's boneroot. Not a child of " + HelperFunctions.TopLevelParent(updatedSkin.transform).name);
                return;
            }

            /////// go through and pick out stuff missing in old transform
            AddMissingChildren(newTransform, oldTransform);

            ////// pick out bones and repair player character
            for(int i = 0; i < updatedSkin.bones.Length; i++) {
                // Names are resolved only under the player's BoneRoot. A bone that is not found
                // stays null, and that null is kept in the array assigned later.
                freshBones[i] = HelperFunctions.FindChildObjectRecursive(oldTransform, updatedSkin.bones[i].name, false);
                if(moveBones && freshBones[i] != null) {
                    freshBones[i].localPosition = updatedSkin.bones[i].localPosition;
                    freshBones[i].localRotation = updatedSkin.bones[i].localRotation;
                    freshBones[i].localScale = updatedSkin.bones[i].localScale;
                }
            }

            /////// actually repair main player body
            brokenSkin.sharedMesh = updatedSkin.sharedMesh;
            // The freshBones order matches updatedSkin.bones, which is the order the new mesh's
            // bone weights index.
            brokenSkin.bones = freshBones;

        }

        /// <summary>
        /// Depth-first walk over the reference hierarchy. Find matches direct children by name, so
        /// existing target children are reused and only gaps are created.
        /// </summary>
        private static void AddMissingChildren(Transform refBone, Transform targetBone) {
            Transform currentRefChild = null;
            Transform currentTargetChild = null;
            for(int i = 0; i < refBone.childCount; i++) {
                currentRefChild = refBone.GetChild(i);
                currentTargetChild = targetBone.Find(currentRefChild.name);

                if(currentTargetChild == null) { //// insert new transform. nothing there currently.
                    GameObject newHolder = new GameObject();
                    currentTargetChild = newHolder.transform;
                    //// attach to correct thing
                    currentTargetChild.parent = targetBone;
                    currentTargetChild.name = currentRefChild.name;
                    currentTargetChild.localPosition = currentRefChild.localPosition;
                    currentTargetChild.localRotation = currentRefChild.localRotation;
                    currentTargetChild.localScale = currentRefChild.localScale;
                }
                AddMissingChildren(currentRefChild, currentTargetChild);
            }
        }

    }
}
