using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// Where a level's player appears. On Start it makes the player from PlayerPrefab here, facing
/// its forward, or brings the player that already exists here.
/// </summary>
public class PlayerSpawnPoint : MonoBehaviour
{
	/// <summary>
	/// Which way the player faces when it appears.
	/// </summary>
	public enum SpawnPointDirection
	{
		Forward,
		Backward
	}

	public static PlayerSpawnPoint Instance { get; private set; }

	public GameObject PlayerPrefab;

	/// <summary>
	/// The player made or moved by the last spawn.
	/// </summary>
	public GameObject LastSpawned { get; private set; }

	protected virtual void Awake()
	{
		Instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	protected virtual void Start()
	{
		Spawn();
	}

	protected virtual void Spawn()
	{
		Quaternion facing = transform.rotation;
		if (GameHook.Instance != null && GameHook.Instance.SpawnPointDirection == SpawnPointDirection.Backward)
		{
			facing = Quaternion.LookRotation(-transform.forward, transform.up);
		}

		if (PlayerController.Instance != null)
		{
			LastSpawned = PlayerController.Instance.gameObject;
			LastSpawned.transform.SetPositionAndRotation(transform.position, facing);
		}
		else if (PlayerPrefab != null)
		{
			LastSpawned = Instantiate(PlayerPrefab, transform.position, facing);
		}
	}
}
