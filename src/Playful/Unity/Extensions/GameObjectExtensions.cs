/*
 * Follows a slash-separated path from the active scene's root objects down through child
 * transforms, matching each segment by name without regard to case.
 */
using UnityEngine.SceneManagement;
using System;
using UnityEngine;

namespace Playful.Unity.Extensions
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Finds a game object by path. Please note this only works for GameObjects in the active scene.
		/// </summary>
		public static GameObject FindByScenePath(string path)
		{
			var scene = SceneManager.GetActiveScene();
			var roots = scene.GetRootGameObjects();
			var strPathParts = path.Split('/');
			GameObject retval = null;
			for (var i = 0; i < strPathParts.Length; i++)
			{
				var strPart = strPathParts[i];
				retval = null;
				foreach (var rootObject in roots)
				{
					// If several siblings share a name, the last one matches.
					if (string.Compare(rootObject.name, strPart, StringComparison.OrdinalIgnoreCase) == 0)
					{
						retval = rootObject;
					}
				}
				if (retval == null)
                {
					return null;
                }
				// The matched object's children become the candidates for the next segment.
				roots = new GameObject[retval.transform.childCount];
				for (var j = 0; j < roots.Length; j++)
				{
					roots[j] = retval.transform.GetChild(j).gameObject;
				}
			}
			return retval;
		}
	}
}
