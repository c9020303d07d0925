/*
 * Keeps an item at each spawn point and refills an emptied point after DispenseDelay. Start keeps
 * the non-null spawn points, or uses its own transform when none are set, hides their renderers
 * and remembers the first one. Update skips that first point, runs one shared timer while a point
 * lacks its item, and dispenses when the timer expires. Turning Active off destroys the items that
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Debug;

// Spawns an item on the spawnpoint, then waits for a time before spawning another
public class ItemDispenser : MonoBehaviour {

	public float DispenseDelay = 3f;
	[SerializeField]
	private GameObject _itemPrefab;
	[SerializeField]
	private List<Transform> _spawnPoints = new List<Transform>();
	private Transform _firstSpawn;
	private int _currentSpawnIndex = 0;

	private class SpawnPoint {
		public Transform SpawnParent;
		public GameObject ActiveItem;
	}
	private List<SpawnPoint> _spawnInstances = new List<SpawnPoint>();

	public string Sound;

	private bool _active = true;
	public bool Active {
		get { return _active; }
		set {
			_active = value;
		}
	}

	/// <summary>
	/// Shared by all points, with -1 meaning no countdown is running, so only one point is refilled
	/// per delay. Because it starts at 0, the first empty point is filled at once.
	/// </summary>
	private float _nextDispense = 0f;

	private void KillDeadSpawns() {
		_spawnPoints.RemoveAll(t => t == null);
	}

	void Start() {
		KillDeadSpawns();

		foreach(var spawn in _spawnPoints) {
			if(spawn.GetComponent<Renderer>() != null) {
				spawn.GetComponent<Renderer>().enabled = false;
			}

			SpawnPoint sp = new SpawnPoint();
			sp.SpawnParent = spawn;
			if(_firstSpawn == null) {
				_firstSpawn = spawn;
			}
			_spawnInstances.Add(sp);
		}
		if(_spawnInstances.Count == 0) {
			SpawnPoint sp = new SpawnPoint();
			sp.SpawnParent = this.transform;
			_spawnInstances.Add(sp);
		}

		Active = true;
	}

	void Update() {
		for(int i=0; i < _spawnInstances.Count; ++i) {
			SpawnPoint sp = _spawnInstances[i];
			// The first listed point never gets an item. In the fallback to this transform,
			// _firstSpawn stays null, so that point does qualify.
			if(Active && (sp.SpawnParent != _firstSpawn)) {
				// An item reparented away from its point counts as gone, and the next dispense
				// replaces the old reference.
				if((sp.ActiveItem == null || sp.ActiveItem.transform.parent != sp.SpawnParent)) {
					if(sp.SpawnParent != null && sp.SpawnParent.GetComponent<Renderer>() != null) {
						sp.SpawnParent.GetComponent<Renderer>().enabled = true;
					}
					if(_nextDispense < 0f) {
						_nextDispense = Time.time + DispenseDelay;
					} else if(Time.time > _nextDispense) {
						sp.ActiveItem = DispenseItem(sp.SpawnParent);
						_nextDispense = -1f;
					}
				}
			} else if(sp.ActiveItem != null){
				if(sp.SpawnParent != null && sp.SpawnParent.GetComponent<Renderer>() != null) {
						sp.SpawnParent.GetComponent<Renderer>().enabled = false;
				}
				Destroy(sp.ActiveItem);
			}
		}
	}

	private GameObject DispenseItem(Transform spawnParent) {
		if(_itemPrefab != null) {
			var go = GameObject.Instantiate(_itemPrefab);
			Vector3 spawnPos = spawnParent == null ? this.transform.position : spawnParent.transform.position;
			go.transform.parent = spawnParent;
			go.transform.position = spawnPos;
			PlayfulAudio.PostEventAt(Sound, this.transform.position);
			return go;
		} else {
			DebugPlayful.LogError("No prefab!");
		}
		return null;
	}
}
