using System.IO;
using Newtonsoft.Json;
using Playful.Unity.Debug;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The game's access to its data: prefabs by resource path (CreatePrefab places a copy), text
/// assets under the streaming assets folder (paths such as "/Config/game.cfg.json"), files by
/// path, and JSON.
/// </summary>
public static class GameDB
{
	public static GameObject GetPrefab(string name)
	{
		return string.IsNullOrEmpty(name) ? null : Resources.Load<GameObject>(name);
	}

	/// <summary>
	/// The prefab of that name, or the given one when the name finds none.
	/// </summary>
	public static GameObject GetPrefab(string name, GameObject prefab)
	{
		GameObject found = GetPrefab(name);
		return found != null ? found : prefab;
	}

	public static GameObject CreatePrefab(string name, Vector3 position)
	{
		return CreatePrefab(name, position, Quaternion.identity);
	}

	public static GameObject CreatePrefab(string name, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = GetPrefab(name);
		if (prefab == null)
		{
			DebugPlayful.LogErrorFormat("GameDB: no prefab at {0}", name);
			return null;
		}
		return Object.Instantiate(prefab, position, rotation);
	}

	/// <summary>
	/// The text of a streaming asset, or null when there is none.
	/// </summary>
	public static string LoadStringAsset(string path)
	{
		return LoadStringFromPath(Application.streamingAssetsPath + path);
	}

	public static string LoadStringFromPath(string path)
	{
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static JSONNode ParseJSON(string text)
	{
		return JSON.Parse(text);
	}

	/// <summary>
	/// A record read from the JSON file of a save profile; null when there is none or it cannot
	/// be read.
	/// </summary>
	public static T LoadJSONRecord<T>(string profile) where T : class
	{
		string text = LoadStringFromPath(PersistentSettings.ConvertToSavePath(profile));
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		try
		{
			return JsonConvert.DeserializeObject<T>(text);
		}
		catch (JsonException e)
		{
			DebugPlayful.LogErrorFormat("GameDB: unreadable record {0}: {1}", profile, e.Message);
			return null;
		}
	}

	public static void SaveJSONAsset(JSONNode json, string path)
	{
		string fullPath = Application.streamingAssetsPath + path;
		Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
		File.WriteAllText(fullPath, json.ToString());
	}
}
