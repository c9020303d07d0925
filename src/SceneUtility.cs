using System.Collections.Generic;
using Playful.SuperLucky.Global;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// State lives in a static set, so it stays between scenes until UpdateIgnoreList clears it.
/// </summary>
public static class SceneUtility
{
    /// <summary>
    /// This list of game object IDs to skip past when grouping, and to keep it safe when setting a layer in a hierarchy
    /// </summary>
	public static HashSet<int> _ignoreList = new HashSet<int>();

	/// <summary>
	/// Updates the ignore list for all objects currently in the scene
	/// </summary>
	public static void UpdateIgnoreList()
	{
		// Every root object that passes CanAdd now goes into the ignore list, so a later
		// PackageAllRootObjects only picks up roots that appeared after this call.
		_ignoreList.Clear();

		// Search for every game object in the "active" scene
		GameObject[] found = GameObject.FindObjectsOfType<GameObject>();
		for (int i = 0; i < found.Length; ++i)
		{
			GameObject go = found[i];
			if (CanAdd(go))
			{
				_ignoreList.Add(go.GetInstanceID());
			}
		}
	}

	/// <summary>
	/// Packages all of the root level objects under a single game object root in the scene.
	/// </summary>
	/// <param name="name">The name of the root game object in the scene.</param>
	/// <returns></returns>
	public static GameObject PackageAllRootObjects(string name)
	{
		// Search for every game object in the "active" scene
		GameObject[] found = GameObject.FindObjectsOfType<GameObject>();
		// The new root is put in the ignore list before the loop because FindObjectsOfType ran
		// earlier and did not see it; later packaging passes will skip it too.
		GameObject root = new GameObject();
		root.name = name;
		_ignoreList.Add(root.GetInstanceID());

		int amountAdded = 0;
		for (int i = 0; i < found.Length; ++i)
		{
			GameObject go = found[i];
			if (CanAdd(go))
			{
				amountAdded++;
				// Objects re-parented here stop being roots, so CanAdd turns them down from now
				// on.
				go.transform.parent = root.transform;
			}
		}

		// Remove it if there are no children at all
		if (amountAdded == 0)
		{
			_ignoreList.Remove(root.GetInstanceID());
			GameObject.Destroy(root);
			root = null;
		}
		return root;
	}

	/// <summary>
	/// Determines whether this game object should be added to the
	/// package under the root node.
	/// </summary>
	private static bool CanAdd(GameObject go)
	{
		// The name-length check comes first so that go.name[0] cannot throw on an object with an
		// empty name.
		return go.transform.parent == null // only get root-level nodes
			&& go.name.Length > 0 && go.name[0] != '_' // do not select nodes beginning with '_' (common for "private" nodes)
			&& !_ignoreList.Contains(go.GetInstanceID()); // Do not add previous nodes that created the package level node
	}

	/// <summary>
	/// Gets the all game objects in a root hierarchy.
	/// </summary>
	/// <param name="root">The root.</param>
	/// <returns></returns>
	public static GameObject[] GetAllObjectsIn(GameObject root)
	{
		if (root == null)
		{
			return new GameObject[0];
		}

		List<GameObject> found = new List<GameObject>();
		found.Add(root);

		// Breadth-first walk over a list that grows while it runs: i moves forward while children
		// are appended, so the root comes first and inactive children are included.
		for (int i = 0; i < found.Count; ++i)
		{
			GameObject go = found[i];
			Transform t = go.transform;
			for (int j = 0; j < t.childCount; ++j)
			{
				Transform child = t.GetChild(j);
				if (child.gameObject != null)
				{
					found.Add(child.gameObject);
				}
			}
		}
		return found.ToArray();
	}

	/// <summary>
	/// Sets the layer of an object in the scene
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <param name="layer">The name of the layer.</param>
	/// <param name="recursive">if set to <c>true</c> the layer will also be set for all children.</param>
	public static void SetLayer(GameObject obj, string layer, bool recursive)
	{
		int id = LayerMask.NameToLayer(layer);
		// A layer name that is not known gives -1 and the call does nothing, with no error.
		if (id < 0) return;
		SceneUtility.SetLayer(obj, id, recursive);
	}

	/// <summary>
	/// Sets the layer of an object in the scene
	/// </summary>
	/// <param name="obj">The GameObject.</param>
	/// <param name="layerID">The ID of the layer.</param>
	/// <param name="recursive">if set to <c>true</c> the layer will also be set for all children.</param>
	public static void SetLayer(GameObject obj, int layerID, bool recursive)
	{
		obj.layer = layerID;
		if (recursive)
		{
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				GameObject child = obj.transform.GetChild(i).gameObject;
				SceneUtility.SetLayer(child, layerID, true);
			}
		}
	}

	/// <summary>
	/// Get the full path of a scene object.
	/// </summary>
	/// <param name="sceneObject">The scene object to ge the transform path for.</param>
	public static string GetTransformPath(GameObject sceneObject)
	{
		List<string> transformPath = new List<string>();
		transformPath.Add(sceneObject.name);
		Transform parent = sceneObject.transform.parent;
		while (parent != null)
		{
			transformPath.Add(parent.name);
			parent = parent.parent;
		}
		// Names are gathered from the leaf up, so reversing gives "Root/Child/Leaf". Names that
		// hold '/' make the path ambiguous.
		transformPath.Reverse();
		string[] reversed = transformPath.ToArray();
		string fullPath = string.Join("/", reversed);
		return fullPath;
	}

	/// <summary>
	/// Returns whether the currently running game scene is a built scene.
	/// </summary>
	public static bool IsBuiltScene()
	{
		// Ordinal, case-sensitive substring test on the level name.
		return GameScenesInterface.InternalLevelName.Contains(".built");
	}

	public static int GetBuildIndexByScenePath(string searchScenePath)
	{
		return UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath(searchScenePath);
    }

	public static string GetScenePathByBuildIndex(int buildIndex)
	{
		return UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(buildIndex);
    }
}
