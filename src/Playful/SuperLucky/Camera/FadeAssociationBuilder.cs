/*
 * Attaches CameraClippingFadeAssociations components to collider objects, listing the renderers
 * that should fade with each collider. BuildColliderRendererMap gathers colliders under the given
 * roots and renderers under every root of the active scene, and excludes three layers and trail
 * renderers. An optional hierarchy pass links renderers found near each collider, and an optional
 * intersection pass links renderers whose bounds overlap the collider's. The two passes combine
 * through AddFadeAssociationsForRenderers, where the overwrite flag decides whether an existing
 * component is replaced or extended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Playful.Core.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.Camera {
	/// <summary>
	/// Builds CameraClippingFadeAssociations that link colliders to the renderers that should fade with them.
	/// </summary>
	[Serializable]
	public static class FadeAssociationBuilder
	{
		
		//filter objects;
		private static UnityEngine.Renderer[] GetAllRelevantRenderersFromCollider(Collider col)
		{
			// Combines renderers on the collider's own object, its children and its parents, plus
			// those under a "Visuals" child. The same renderer can appear more than once in the
			// result.
			var ownMeshes = col.GetComponents<Renderer>();
			var childMeshes = col.GetComponentsInChildren<Renderer>();
			var parentMeshes = col.GetComponentsInParent<Renderer>();
			Renderer[] visualsMeshes = null;
			var parent = col.transform.parent;
			Transform gparent = null;
			if (parent != null) {
				gparent = parent.parent;
			}
			Transform visualsChild = null;
			if (col.transform.parent != null) {
				visualsChild = HelperFunctions.FindChildObject(parent, "Visuals");
			}
			
			// The "Visuals" lookup tries the parent first and falls back to the grandparent only
			// when the parent has none.
			if (visualsChild == null && gparent != null) {
				visualsChild = HelperFunctions.FindChildObject(gparent, "Visuals");
			}
			if (visualsChild != null)
				visualsMeshes = visualsChild.GetComponentsInChildren<Renderer>();

			var meshes = ownMeshes.Concat(parentMeshes).Concat(childMeshes);
			if (visualsMeshes != null)
				meshes = meshes.Concat(visualsMeshes);

			return meshes.ToArray();
		}
		
		/// <summary>
		/// Layer indices tested by GameObjectWontFade.
		/// </summary>
		const int SKYBOX_GEO = 30;
		const int DEFAULT_AND_CAMERA_COLL = 31;
		const int CAMERA_COLL = 27;

		public static void DeleteFadeAssociations(GameObject[] rootObjects)
		{
			for (int i = 0; i < rootObjects.Length; i++) {
				var associations = rootObjects[i].GetComponentsInChildren<CameraClippingFadeAssociations>();

				// Deletes from the end of the array, and null entries are skipped.
				for (int j = associations.Length - 1; j >= 0; j--) {
					if (associations[j] != null) {
						associations[j].Delete();
					}
				}
			}
		}
		
		public static void BuildColliderRendererMap(GameObject[] rootObjects, bool useIntersection, bool useHierarchy, bool overwrite)
		{
			var activeScene = SceneManager.GetActiveScene();

			var rootObjectsScene = activeScene.GetRootGameObjects();

			var collidersInRootObject = new Collider[] { };
			for (int i = 0; i < rootObjects.Length; i++) {
				// Includes colliders on inactive objects because of the true argument, and gathers
				// across every given root.
				collidersInRootObject = collidersInRootObject.Concat(rootObjects[i].GetComponentsInChildren<Collider>(true));
			}

			var rendererArray = new Renderer[] { };
			for (int i = 0; i < rootObjectsScene.Length; i++) {
				rendererArray = rendererArray.Concat(rootObjectsScene[i].GetComponentsInChildren<Renderer>(true));
			}

			// Blanks out excluded renderers up front; both passes skip null entries.
			for (int i = 0; i < rendererArray.Length; i++) {
				if (GameObjectWontFade(rendererArray[i].gameObject) || rendererArray[i] is TrailRenderer) {
					rendererArray[i] = null;
				}
			}

			float progress = 0f;
			float progressTotal = collidersInRootObject.Length * (Convert.ToInt32(useHierarchy) + Convert.ToInt32(useIntersection) );
			bool hierarchyDidOverride = false;
			var hierarchyOverwritten = new HashSet<Collider>();

			// FIRST PASS - HIERARCHY
			if (useHierarchy) {
				// Wont-fade colliders are nulled here so the intersection pass skips them. Trigger
				// colliders are only skipped and are filtered again later.
				for (int i = collidersInRootObject.Length - 1; i >= 0; i--) {
				
					// Ignore objects that wont fade
					if (GameObjectWontFade(collidersInRootObject[i].gameObject) ) {
						collidersInRootObject[i] = null;
						continue;
					}
					// Ignore colliders that are triggers
					if (collidersInRootObject[i].isTrigger) {
						continue;
					}

					var meshRendererArray = GetAllRelevantRenderersFromCollider(collidersInRootObject[i])
						.Where(r => r != null && !GameObjectWontFade(r.gameObject) && !(r is TrailRenderer)).ToArray();

					for (int rIndex = 0; rIndex < rendererArray.Length; rIndex++) {
						if (rendererArray[rIndex] == null) {
							continue;
						}
						if (GameObjectWontFade(rendererArray[rIndex].gameObject) || rendererArray[rIndex] is TrailRenderer) {
							rendererArray[rIndex] = null;
						}
					}

					progress += 1f;
				
					var added = AddFadeAssociationsForRenderers(meshRendererArray, collidersInRootObject[i].gameObject, overwrite);
					// A non-null result means renderers were found. Under overwrite, the collider
					// is recorded so the intersection pass appends to its fresh component instead
					// of replacing it.
					if (overwrite && added != null) {
						hierarchyDidOverride = true;
						hierarchyOverwritten.Add(collidersInRootObject[i]);
					}
				}
			}

			// SECOND PASS - INTERSECTION
			if (useIntersection) {
				for (int i = 0; i < collidersInRootObject.Length; i++) {
					if (collidersInRootObject[i] == null) {
						continue;
					}
					// Ignore objects that wont fade
					if (GameObjectWontFade(collidersInRootObject[i].gameObject)) {
						continue;
					}
					// Ignore colliders that are triggers
					if (collidersInRootObject[i].isTrigger) {
						continue;
					}

					// Only the intersection pass skips disabled colliders.
					if (collidersInRootObject[i].enabled == false) {
						continue;
					}

					var meshRendererList = new List<UnityEngine.Renderer>();

					for (int rIndex = 0; rIndex < rendererArray.Length; rIndex++)
					{
						// cleaning
						if (rendererArray[rIndex] == null) {
							continue;
						}
						// Ignore objects that wont fade
						if (GameObjectWontFade(rendererArray[rIndex].gameObject)) {
							continue;
						}
						// Ignore renderers that are trail renderers
						if (rendererArray[rIndex] is TrailRenderer) {
							continue;
						}

						// collider vs bounds
						if (collidersInRootObject[i].bounds.Intersects(rendererArray[rIndex].bounds)) {
							meshRendererList.Add(rendererArray[rIndex] );
						}
					}

					// For example, with overwrite true, a collider rewritten by the hierarchy pass
					// gets false, so its new renderers are appended and deduplicated. A collider
					// not rewritten there gets true, so its old component is replaced.
					bool forceOverwrite = overwrite && (hierarchyDidOverride == false || !hierarchyOverwritten.Contains(collidersInRootObject[i]));
					AddFadeAssociationsForRenderers(meshRendererList.ToArray(), collidersInRootObject[i].gameObject, forceOverwrite);
				
					progress += 1f;
				}
			}
		}

		public static bool GameObjectWontFade(GameObject obj)
		{
			return obj.layer == DEFAULT_AND_CAMERA_COLL || obj.layer == CAMERA_COLL || obj.layer == SKYBOX_GEO;
		}

		/// <summary>
		/// Returns null and changes nothing when there are no renderers. With overwrite, any
		/// existing component is deleted and a new one is created. Otherwise the renderers are
		/// appended and duplicates are removed with Distinct.
		/// </summary>
		public static CameraClippingFadeAssociations AddFadeAssociationsForRenderers(Renderer[] renderers, GameObject obj, bool overwrite)
		{
			if (renderers == null || renderers.Length == 0) {
				return null;
			}

			var associations = obj.GetComponent<CameraClippingFadeAssociations>();
			if (associations != null && overwrite)
			{
				associations.Delete();
				associations = null;
			}

			if (associations == null) {
				associations = obj.AddComponent<CameraClippingFadeAssociations>();
				associations.Renderers.AddRange(renderers);
			}
			else {
				associations.Renderers.AddRange(renderers);
				associations.Renderers = associations.Renderers.Distinct().ToList();
			}

			return associations;
		}
	}
}
