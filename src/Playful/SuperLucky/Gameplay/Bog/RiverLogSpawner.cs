/*
 * Spawns river logs from its own position along its forward axis at a fixed interval, optionally
 * after an initial delay and optionally capped at maxLogs. Prewarm fills the river when the
 * spawner is enabled, and RiverLogMover sets up every log with a speed, a remaining life and the
 * spike setting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Bog
{
  public class RiverLogSpawner : Element
  {
    public float riverLogSpeed = 3.5f;
    public float riverLogLife = 70f;
    public GameObject riverLog;
    public float logSpawnTimer = 7f;
    public bool prewarm = true;
    public bool useMaxLogs = false;
    public int maxLogs = 0;
    public float delaySpawnTimer = 0.0f;
    public bool useSpikes = false;
    /// <summary>
    /// Set once delaySTimer passes delaySpawnTimer and never cleared in this class.
    /// </summary>
    public bool startLogs = false;
    public float logTimer = 0.0f;
    public float delaySTimer = 0.0f;
    /// <summary>
    /// Counts both prewarmed and timed logs against maxLogs.
    /// </summary>
    private int currLogs = 0;
    private Vector3 _spawnPos;
    private Quaternion _spawnRot;

    private void Start()
    {
      if (riverLog == null)
        return;
      _spawnPos = transform.position;
      _spawnRot = transform.rotation;
    }

    private void OnEnable()
    {
      if (!prewarm)
        return;
      StartCoroutine(Prewarm());
    }

    private IEnumerator Prewarm()
    {
      // OnEnable runs before Start on first enable, so waiting lets Start capture the spawn pose
      // first.
      yield return new WaitForEndOfFrame();
      yield return new WaitForEndOfFrame();
      float lifeRemaining = riverLogLife;
      int i = 0;
      while (lifeRemaining > 0.0)
      {
        // Log i sits as far along as riverLogSpeed carries it in i spawn intervals, with that much
        // less life. Example: life 70, timer 7 and speed 3.5 give 10 logs at offsets 0, 24.5, 49
        // and so on, with lives 70, 63, 56 and so on down to 7.
        float offset = riverLogSpeed * i * logSpawnTimer;
        if (useMaxLogs && maxLogs > currLogs)
        {
          if (lifeRemaining > 0.0)
          {
            SpawnLog(lifeRemaining, offset);
            ++currLogs;
          }
        }
        else if (!useMaxLogs && lifeRemaining > 0.0)
          SpawnLog(lifeRemaining, offset);
        lifeRemaining -= logSpawnTimer;
        ++i;
      }
      yield return null;
    }

    private GameObject SpawnLog(float lifeRemaining, float offset = 0f)
    {
      GameObject log = Instantiate(riverLog, _spawnPos + transform.forward * offset, _spawnRot);
      log.GetComponent<RiverLogMover>().SetupLog(riverLogSpeed, lifeRemaining, useSpikes);
      DisableOutsideOfLongRange longRangeCulling = log.GetComponent<DisableOutsideOfLongRange>();
      if (longRangeCulling != null)
        longRangeCulling.enabled = false;
      return log;
    }

    private void FixedUpdate()
    {
      if (riverLog == null)
        return;
      // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
      logTimer += Time.deltaTime;
      delaySTimer += Time.deltaTime;
      if (delaySTimer > delaySpawnTimer)
        startLogs = true;
      // logTimer resets only when a log spawns, so once the cap is reached it simply keeps
      // growing.
      if (!startLogs || logTimer <= logSpawnTimer)
        return;
      if (useMaxLogs && maxLogs > currLogs)
      {
        GameObject currentLog = SpawnLog(riverLogLife);
        LogSpawned(currentLog);
        ++currLogs;
      }
      else
      {
        if (useMaxLogs)
          return;
        GameObject currentLog = SpawnLog(riverLogLife);
        LogSpawned(currentLog);
      }
    }

    private void LogSpawned(GameObject currentLog)
    {
      logTimer = 0.0f;
      Animator logAnimator = currentLog.GetComponentInChildren<Animator>();
      if (!(logAnimator != null))
        return;
      logAnimator.SetBool("Spawn", true);
    }
  }
}
