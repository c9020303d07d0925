/*
 * Spawns a ring of copies of a prefab around this object, can reveal them one at a time, and then
 * spins the ring on each stepped update until every copy is gone. Start places the copies and
 * records them in _spawned. The reveal coroutine and SteppedUpdate both read that list by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.Input;

public class OrbitingPickups : Element, IGrantShimmers
{
    public GameObject SpawnPrefab;
    public int PickupCount = 4;
    public float Radius = 2.0f;
    public float Speed = 5.0f;
    public float SpawnTime = 0.5f;
    public bool DisableWhenPickupsGone = true;

    private List<GameObject> _spawned = new List<GameObject>();

    /// <summary>
    /// Multiplies the prefab's count by the ring size, so 2 shimmers in the prefab with 4 pickups
    /// gives 8.
    /// </summary>
    public int ShimmerSpawnCount { get { return HelperFunctions.CountShimmersInPrefab(SpawnPrefab) * PickupCount; } }
    public int SpecialSpawnCount { get { return HelperFunctions.CountSpecialsInPrefab(SpawnPrefab) * PickupCount; } }

    void Start()
    {
        if (PickupCount == 0 || SpawnPrefab == null || !ValidateInMode.CheckObjectIsValid(SpawnPrefab))
            return;

        // Spaces the copies evenly: 4 pickups give 90 degrees, so copies sit at 0, 90, 180 and 270
        // degrees.
        float angle = 360.0f / PickupCount;

        for (int i = 0; i < PickupCount; ++i)
            SpawnPickup(angle * i);

        if (SpawnTime > 0)
            StartCoroutine(ActivateOverTime(SpawnTime));

        // Registration happens only after the guard above has passed, so a ring that never spawned
        // never spins or disables itself.
        DelayedWork.AddDynamicallyStepped(Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.gameObject, this, SteppedUpdate);
    }

    void SpawnPickup(float angle)
    {
        // Each copy starts Radius away along world right, and RotateAround then swings it to its
        // slot about this object's up axis.
        GameObject pickup = Instantiate<GameObject>(SpawnPrefab, this.transform.position + Vector3.right * Radius, Quaternion.identity);

        pickup.transform.RotateAround(this.transform.position, this.transform.up, angle);

        _spawned.Add(pickup);

        if (SpawnTime > 0)
            pickup.SetActive(false);

        // The copy is parented after it is placed, and assigning Transform.parent keeps the world
        // position just computed.
        pickup.transform.parent = this.transform;
    }

    IEnumerator ActivateOverTime(float time)
    {
        for (int i = 0; i < PickupCount; ++i)
        {
            // Reveals one pickup per interval: with 4 pickups and 0.5 seconds they appear at 0,
            // 0.5, 1.0 and 1.5 seconds.
            _spawned[i].SetActive(true);

            PlayEffectOnEnable.PrimeAndPlay(_spawned[i]);

            yield return new WaitForSeconds(time);
        }

        yield return null;
    }

    void SteppedUpdate(float deltaTime)
    {
        // Hidden pickups that are not destroyed still count here, so the ring stays active during
        // the reveal.
        bool stillWorking = false;
        for (int i = 0; i < _spawned.Count; ++i)
        {
            // Unity's overloaded null check treats destroyed pickups as null, which is how they
            // drop out of the spin and the count.
            if (_spawned[i] != null)
            {
                stillWorking = true;
                if (Speed != 0)
                    _spawned[i].transform.RotateAround(this.transform.position, this.transform.up, deltaTime * Speed);
            }
        }

        if (!stillWorking && DisableWhenPickupsGone)
            this.gameObject.SetActive(false);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(this.transform.position, this.Radius);
    }
}
