/*
 * A hovering NPC drops projectiles on its target. DoUpdate hovers the NPC at an offset from the
 * target, or from its spawn point when it has none. While it has a target, UpdateBombing counts
 * down LaunchInterval and starts AttackRoutine. The projectile leaves through LaunchSingle, either
 * at once or through AttackEvent after a taunt. LaunchSingle aims with prediction and random
 * scatter and calls LaunchAtTarget. That method spawns the prefab and throws it, then restarts
 * ChooseShotType, which hides the dummy projectile visuals and shows them again after
 * BombAppearDelay.
 */
using System.Collections;
using LT;
using Playful.SuperLucky.Effects;
using UnityEngine;

public class NPCBomberController : NPCControllerElement
{
    public enum TargetMode
    {
        Normal,
        AheadFarNear
    }

    public Transform LaunchAnchor;

    public GameObject PrimaryLaunchPrefab;

    public GameObject PrimaryDummyVisuals;

    public GameObject SecondaryLaunchPrefab;

    public GameObject SecondaryDummyVisuals;

    public TargetMode DesiredTargetMode;

    public Vector3 TargetOffset = new Vector3(0f, 6f, 15f);

    public Vector3 TargetOffsetFar = new Vector3(0f, 6f, 15f);

    public Vector3 TargetOffsetNear = new Vector3(0f, 6f, 15f);

    public float MoveSpeed = 8f;

    public float RotationSpeed = 90f;

    public bool LaunchEnabled = true;

    public float LaunchInterval = 4f;

    public float TauntDuration = 1f;

    public float BombAppearDelay = 1f;

    public float AheadTimeFar;

    public float AheadTimeNear;

    public float AheadPercentFar;

    public float RandomLaunchOffset = 2f;

    public float ProjectionTime = 3f;

    [SerializeField]
    private bool _randomOffset = true;

    private float _launchRemaining;

    private bool _usePrimaryShot = true;

    private bool nextAttackFar;

    private Vector3 spawnPos;

    /// <summary>
    /// With no visual element the shot fires at once. Otherwise the taunt plays for TauntDuration
    /// and then the attack animation is triggered.
    /// </summary>
    public IEnumerator AttackRoutine()
    {
        NPCVisualElement visual = NPC.Visual;
        if (visual == null)
        {
            LaunchSingle();
            yield break;
        }
        visual.TriggerTaunt();
        yield return new WaitForSeconds(TauntDuration);
        visual.TriggerAttack();
    }

    /// <summary>
    /// Second way into LaunchSingle, separate from the visual-less path in AttackRoutine.
    /// </summary>
    private void AttackEvent()
    {
        LaunchSingle();
    }

    public void LaunchAtTarget(GameObject launchMe, Vector3 targetPosition)
    {
        Vector3 launchPosition = LaunchAnchor.position;
        Quaternion launchRotation = LaunchAnchor.rotation;
        Transform floorAttach = launchMe.transform.Find("FloorAttach");
        if ((bool)floorAttach)
        {
            // Moves the spawn point so the prefab's FloorAttach child, not its pivot, lines up
            // with the anchor. For example, with scale.y 2 and FloorAttach at local y 0.5, the
            // spawn moves 1 unit along the anchor's down axis.
            launchPosition += launchRotation * Vector3.down * launchMe.transform.localScale.y * floorAttach.localPosition.y;
        }
        GameObject newGo = Object.Instantiate(launchMe, launchPosition, launchRotation);
        HelperFunctions.ToggleAllColliders(newGo.transform, false, true);
        HelperFunctions.DelayAction(this, delegate
        {
            HelperFunctions.ToggleAllColliders(newGo.transform, state: true);
        }, 0.25f);
        // Flight time is AheadTimeNear whatever the target mode.
        HelperFunctions.LaunchAndHitExactTime(newGo.transform, targetPosition, AheadTimeNear);
        Rigidbody body = newGo.GetComponent<Rigidbody>();
        if ((bool)body)
        {
            body.angularVelocity = UnityEngine.Random.onUnitSphere * 360f;
        }
        // Each launch hides the dummy bomb and shows it again after BombAppearDelay.
        StartCoroutine(ChooseShotType());
    }

    private void LaunchSingle()
    {
        if (!LaunchAnchor)
        {
            return;
        }
        if (!PrimaryLaunchPrefab)
        {
            return;
        }
        if (!NPC.Target)
        {
            return;
        }
        // Starts from the target position, predicted ahead when in AheadFarNear mode.
        Vector3 aimPoint = GetTargetPosition();
        if (ProjectionTime > 0f)
        {
            Rigidbody targetBody = NPC.Target.GetComponent<Rigidbody>();
            if ((bool)targetBody)
            {
                // Only horizontal velocity is projected. For example, a velocity of (4, -2, 0)
                // with ProjectionTime 3 moves the aim point by (12, 0, 0).
                Vector3 velocity = targetBody.velocity;
                velocity.y = 0f;
                aimPoint += velocity * ProjectionTime;
            }
        }
        if (_randomOffset)
        {
            // Puts the aim point at a random spot on a horizontal circle of radius
            // RandomLaunchOffset.
            aimPoint += Quaternion.AngleAxis(Random.value * 360f, Vector3.up) * Vector3.forward * RandomLaunchOffset;
        }
        if (_usePrimaryShot && (bool)PrimaryLaunchPrefab)
        {
            LaunchAtTarget(PrimaryLaunchPrefab, aimPoint);
        }
        else if (!_usePrimaryShot && (bool)SecondaryLaunchPrefab)
        {
            LaunchAtTarget(SecondaryLaunchPrefab, aimPoint);
        }
        // The far/near choice is rolled again after every shot. Only AheadFarNear mode reads it.
        SetNextAttackFar();
    }

    private void UpdateBombing()
    {
        if (!LaunchEnabled)
        {
            return;
        }
        // The countdown uses Time.deltaTime. _launchRemaining starts at 0, so the first attack
        // begins on the first update that has a target.
        if (_launchRemaining > 0f)
        {
            _launchRemaining -= Time.deltaTime;
            return;
        }
        StartCoroutine(AttackRoutine());
        // Reset at the moment the attack coroutine starts, so the taunt delay falls inside the
        // interval rather than adding to it.
        _launchRemaining = LaunchInterval;
    }

    private void Start()
    {
        _launchRemaining = 0f;
        if (DesiredTargetMode == TargetMode.AheadFarNear)
        {
            SetNextAttackFar();
        }
        spawnPos = base.transform.position;
        StartCoroutine(ChooseShotType());
    }

    private IEnumerator ChooseShotType()
    {
        if ((bool)PrimaryDummyVisuals)
        {
            PrimaryDummyVisuals.SetActive(value: false);
        }
        if ((bool)SecondaryDummyVisuals)
        {
            SecondaryDummyVisuals.SetActive(value: false);
        }
        yield return new WaitForSeconds(BombAppearDelay);
        // Set true right before it is read, so the primary dummy visuals are the ones shown.
        _usePrimaryShot = true;
        GameObject nextVisuals = ((!_usePrimaryShot) ? SecondaryDummyVisuals : PrimaryDummyVisuals);
        if ((bool)nextVisuals)
        {
            nextVisuals.SetActive(value: true);
            ScaleTo scaleTo = nextVisuals.GetComponent<ScaleTo>();
            if ((bool)scaleTo)
            {
                scaleTo.DoScale();
            }
        }
    }

    private void SetNextAttackFar()
    {
        // AheadPercentFar acts as a 0–1 chance. With 0.3, about three shots in ten use the far
        // offset and ahead time.
        nextAttackFar = UnityEngine.Random.Range(0f, 1f) <= AheadPercentFar;
    }

    public override void DoUpdate(float deltaTime)
    {
        Vector3 hoverPoint = Vector3.zero;
        Transform targetTransform = null;
        if ((bool)NPC.Target)
        {
            hoverPoint = NPC.Target.transform.position;
            targetTransform = NPC.Target.transform;
            UpdateBombing();
        }
        else
        {
            hoverPoint = spawnPos;
            StopCoroutine(AttackRoutine());
        }
        if (DesiredTargetMode == TargetMode.AheadFarNear)
        {
            hoverPoint += (nextAttackFar ? TargetOffsetFar : TargetOffsetNear);
        }
        else
        {
            hoverPoint += TargetOffset;
        }
        if ((bool)targetTransform)
        {
            int layermask = 1 << LayerMask.NameToLayer("Default");
            // Casts down from 10 units above the hover point for up to 15 units on the Default
            // layer. If the hit ground is above the target's origin, the hover point rises by the
            // difference. Ground at y 3 with the target at y 0 lifts it by 3.
            if (Physics.Raycast(hoverPoint + new Vector3(0f, 10f, 0f), base.transform.TransformDirection(Vector3.down), out var hitInfo, 15f, layermask) && hitInfo.point.y > targetTransform.TransformPoint(Vector3.zero).y)
            {
                hoverPoint.y += hitInfo.point.y - targetTransform.TransformPoint(Vector3.zero).y;
            }
        }
        NPC.Waypoint = hoverPoint;
        if (NPC.ActiveMotor.RotationEnabled)
        {
            // The lock keeps the motor from turning the NPC, so the rotation set below stays in
            // place.
            NPC.ActiveMotor.AddRotationLock(this);
        }
        NPC.SetTargetSpeed(MoveSpeed);
        NPC.ApplyMotor(deltaTime);
        Quaternion rotation = Quaternion.AngleAxis(180f, Vector3.up);
        // Turns toward a fixed 180° yaw by at most RotationSpeed degrees per call.
        NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, rotation, RotationSpeed);
    }

    private Vector3 GetTargetPosition()
    {
        // Normal mode asks for the target's current position, with no lead.
        float aheadTime = 0f;
        if (DesiredTargetMode == TargetMode.AheadFarNear)
        {
            aheadTime = (nextAttackFar ? AheadTimeFar : AheadTimeNear);
        }
        return NPC.GetTargetPosition(aheadTime);
    }
}
