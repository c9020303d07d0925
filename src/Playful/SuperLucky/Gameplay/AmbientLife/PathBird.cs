/*
 * Drives an ambient bird that flies between nearby perches on timers, hops around within its
 * current perch, scatters when the player comes close and is knocked about by swipes or player
 * contact. Start gathers the perches within PerchPickRadius once. Update decides each frame
 * whether to fly, picks a destination through GetPerchPosition and builds a three-point spline
 * tween in MakePath. While no tween is running, the bird turns toward the main camera and
 * schedules hops. Stunning suspends all of this by disabling the component and handing the
 * rigidbody to physics until the stun coroutine re-enables it.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.AmbientLife
{
  public class PathBird : MonoBehaviour
  {
    private const float MaxDistanceToPlaySounds = 30f;
    public float PerchPickRadius = 20f;
    public float PlayerScatterRadius = 1f;
    public float MinTimeBetweenFlee = 0.2f;
    public float MinSpeed = 1f;
    public float MaxSpeed = 2f;
    public float HopSpeed = 2f;
    public float MinTimeBetweenPath = 5f;
    public float MaxTimeBetweenPath = 10f;
    public float PathHeight = 2f;
    public float MinTimeBetweenHop = 0.25f;
    public float MaxTimeBetweenHop = 1f;
    public float HopHeight = 0.5f;
    public float LookLerp = 1f;
    public float StunDuration = 3f;
    public bool AvoidPlayer = true;
    public BirdPerchPosition InitialPerch;
    public string FlyAwaySound;
    public string IsFlyingAnimBool = "IsFlying";
    public string PlayerReactionEffect;
    public float MinTimeBetweenPlayerReactions = 5f;
    public float SwipeKnockbackDistance = 3f;
    public float SwipeKnockbackHeight = 2f;
    public float SwipeRandomRotationSpeed = 360f;
    /// <summary>
    /// Shared by all birds and looked up once, by the first bird whose Start finds it unset.
    /// </summary>
    private static UnityEngine.Camera _mainCamera;
    [SerializeField]
    [Tooltip("Makes tweens not happen, replaces with a transform set.  Used for demo to make owl not fly to the logo at startup")]
    private bool _isIntroBird;
    private AbstractGoTween _activeTween;
    /// <summary>
    /// Holds the nearby perches found in Start; perches enabled later are not added.
    /// </summary>
    private List<BirdPerchPosition> _perchPositions;
    /// <summary>
    /// Scratch list that GetPerchPosition clears and refills on every call.
    /// </summary>
    private List<BirdPerchPosition> _potentialPositions = new List<BirdPerchPosition>();
    private float _lastFlee;
    private BirdPerchPosition _targetPerch;
    private float _nextPath;
    private float _nextHop;
    private Rigidbody _body;
    private Animator _animator;
    private float _lastPlayerReaction;
    private Coroutine _stunRoutine;

    public void Stun()
    {
      // Restarting the coroutine makes a second stun restart the timer rather than run two timers
      // side by side.
      if (this._stunRoutine != null)
        this.StopCoroutine(this._stunRoutine);
      this._stunRoutine = this.StartCoroutine(this.HandleStun(this.StunDuration));
    }

    private IEnumerator HandleStun(float duration)
    {
      // Disabling the component stops Update, but this coroutine keeps running, since coroutines
      // only halt when the GameObject is deactivated.
      this.enabled = false;
      if ((bool) (Object) this._body)
        this._body.isKinematic = false;
      if ((bool) (Object) this._animator)
        this._animator.SetBool(this.IsFlyingAnimBool, false);
      if (this._activeTween != null)
        Go.removeTween(this._activeTween);
      yield return (object) new WaitForSeconds(duration);
      this.enabled = true;
      // Setting _nextPath to now makes the next Update fly the bird to a fresh perch.
      this._nextPath = Time.time;
      if ((bool) (Object) this._body)
        this._body.isKinematic = true;
    }

    private void OnSwipe(SwipeInteractionEvent e)
    {
      e.Accept();
      // Stun comes first because its coroutine runs up to its first yield at once, making the body
      // non-kinematic before LaunchAt pushes it.
      this.Stun();
      HelperFunctions.LaunchAt(this._body, this.transform.position + e.Direction * this.SwipeKnockbackDistance + Vector3.up * this.SwipeKnockbackHeight, true, 5f);
      this._body.angularVelocity = Random.onUnitSphere * this.SwipeRandomRotationSpeed;
    }

    private void GiveSelfPath()
    {
      Vector3 pos;
      Quaternion rotation;
      BirdPerchPosition perch;
      this.GetPerchPosition(out pos, out rotation, out perch);
      // With no nearby perch nothing happens, and because _nextPath is left unchanged, Update
      // retries every frame.
      if (!((Object) perch != (Object) null))
        return;
      this.MakePath(pos, rotation, perch);
    }

    public void MakePath(
      Vector3 targetPos,
      Quaternion targetRotation,
      BirdPerchPosition target,
      bool isHop = false)
    {
      // Hops stay on the current perch, so perch bookkeeping and the fly-away sound apply only to
      // real flights.
      if (!isHop)
      {
        if ((Object) this._targetPerch != (Object) null)
          this._targetPerch.RemoveBird(this);
        this._targetPerch = target;
        this._targetPerch.AddBird(this);
        if (!string.IsNullOrEmpty(this.FlyAwaySound) && (Object) PathBird._mainCamera != (Object) null && ((PathBird._mainCamera.transform.position - this.transform.position).sqrMagnitude < 900.0))
          PlayfulAudio.PostEventAttached(this.FlyAwaySound, this.transform);
      }
      Vector3 position = this.transform.position;
      if (this._activeTween != null)
      {
        Go.removeTween(this._activeTween);
        this._activeTween = null;
      }
      // The path rises straight up from the current spot, then heads to the target. Example: from
      // the origin with PathHeight 2 to (3, 2, 4), the segments measure 2 and 5, so pathLength is
      // 7 and a speed between 1 and 2 gives a flight of 3.5 to 7 seconds.
      Vector3[] pathNodes = new Vector3[3]
      {
        position,
        position + Vector3.up * (isHop ? this.HopHeight : this.PathHeight),
        targetPos
      };
      float pathLength = 0.0f;
      for (int index = 1; index < pathNodes.Length; ++index)
      {
        pathLength += (pathNodes[index] - position).magnitude;
        position = pathNodes[index];
      }
      float duration = pathLength / (isHop ? this.HopSpeed : Random.Range(this.MinSpeed, this.MaxSpeed));
      // The next flight or hop is scheduled from the moment this one ends, plus a random rest.
      if (!isHop)
        this._nextPath = Time.time + duration + Random.Range(this.MinTimeBetweenPath, this.MaxTimeBetweenPath);
      else
        this._nextHop = Time.time + duration + Random.Range(this.MinTimeBetweenHop, this.MaxTimeBetweenHop);
      GoSpline pathPoints = new GoSpline(pathNodes);
      GoTweenConfig goTweenConfig = new GoTweenConfig();
      goTweenConfig.positionPath(pathPoints, false, isHop ? GoLookAtType.None : GoLookAtType.NextPathNode);
      // The intro bird teleports instead of flying, which is the only use of targetRotation; its
      // hops still tween.
      if (this._isIntroBird && !isHop)
      {
        this.transform.position = targetPos;
        this.transform.rotation = targetRotation;
      }
      else
        this._activeTween = Go.to(this.transform, duration, goTweenConfig);
    }

    private void Update()
    {
      // Flee checks are throttled by MinTimeBetweenFlee and skipped when a timed flight is already
      // due.
      bool shouldFly = (double) Time.time > (double) this._nextPath;
      if (this.AvoidPlayer && !shouldFly && (double) Time.time > (double) this._lastFlee + (double) this.MinTimeBetweenFlee)
      {
        PlayerController player = PlayerController.Instance;
        // Compares squared distances, so the bird scatters when the player is inside
        // PlayerScatterRadius without taking a square root.
        if ((Object) player != (Object) null && ((this.transform.position - player.Position).sqrMagnitude < this.PlayerScatterRadius * this.PlayerScatterRadius))
        {
          this._lastFlee = Time.time;
          shouldFly = true;
          // The reaction effect has its own cooldown, so repeated scatters don't replay it every
          // time.
          if (!string.IsNullOrEmpty(this.PlayerReactionEffect) && (double) Time.time > (double) this._lastPlayerReaction + (double) this.MinTimeBetweenPlayerReactions)
          {
            EffectUtil.PlayEffect((MonoBehaviour) player, this.PlayerReactionEffect, true, false);
            this._lastPlayerReaction = Time.time;
          }
        }
      }
      if (shouldFly)
        this.GiveSelfPath();
      // A finished or removed tween counts as idle, and this flag also drives the animator's
      // flying bool below.
      bool isIdle = this._activeTween == null || this._activeTween.state != GoTweenState.Running;
      if (isIdle)
      {
        if (this._activeTween != null)
        {
          Go.removeTween(this._activeTween);
          this._activeTween = null;
        }
        if ((bool) (Object) PathBird._mainCamera && !this._isIntroBird)
          this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(PathBird._mainCamera.transform.position - this.transform.position), this.LookLerp * Time.deltaTime);
        // Hops start only while idle, so a hop never interrupts a flight; it picks a new point on
        // the same perch.
        if ((double) Time.time > (double) this._nextHop && (Object) this._targetPerch != (Object) null)
        {
          Vector3 pos;
          Quaternion rotation;
          this._targetPerch.GetPosition(out pos, out rotation);
          this.MakePath(pos, rotation, this._targetPerch, true);
        }
      }
      if (!((Object) this._animator != (Object) null))
        return;
      this._animator.SetBool(this.IsFlyingAnimBool, !isIdle);
    }

    private void OnPlayerCollision(PlayerCollisionEvent e)
    {
      // A disabled bird is already stunned, and ignoring contact here keeps repeated collisions
      // from restarting the stun timer.
      if (!this.enabled)
        return;
      this.Stun();
    }

    private void Start()
    {
      if ((Object) PathBird._mainCamera == (Object) null)
        PathBird._mainCamera = UnityEngine.Camera.main;
      this._body = this.GetComponent<Rigidbody>();
      this._perchPositions = new List<BirdPerchPosition>();
      Vector3 position = this.transform.position;
      float perchPickRadiusSqr = this.PerchPickRadius * this.PerchPickRadius;
      for (int index = 0; index < BirdPerchPosition.PerchCount; ++index)
      {
        BirdPerchPosition perch = BirdPerchPosition.GetPerch(index);
        if ((perch.transform.position - position).sqrMagnitude < perchPickRadiusSqr)
          this._perchPositions.Add(perch);
      }
      this._animator = this.GetComponentInChildren<Animator>();
      // Without InitialPerch, _nextPath stays zero, so the bird picks a perch as soon as Update
      // sees Time.time past it.
      if (!((Object) this.InitialPerch != (Object) null))
        return;
      this._targetPerch = this.InitialPerch;
      // A starting perch delays the first flight by one normal rest interval.
      this._nextPath = Time.time + Random.Range(this.MinTimeBetweenPath, this.MaxTimeBetweenPath);
    }

    private void GetPerchPosition(
      out Vector3 pos,
      out Quaternion rotation,
      out BirdPerchPosition perch)
    {
      if (this._perchPositions != null && this._perchPositions.Count > 0)
      {
        this._potentialPositions.Clear();
        for (int index = 0; index < this._perchPositions.Count; ++index)
        {
          if (this._perchPositions[index].CanAcceptBirds)
            this._potentialPositions.Add(this._perchPositions[index]);
        }
        // When every nearby perch is full, the cap is ignored and any nearby perch may be picked.
        if (this._potentialPositions.Count == 0)
          this._potentialPositions.AddRange((IEnumerable<BirdPerchPosition>) this._perchPositions);
        BirdPerchPosition potentialPosition = this._potentialPositions[Random.Range(0, this._potentialPositions.Count)];
        potentialPosition.GetPosition(out pos, out rotation);
        perch = potentialPosition;
      }
      else
      {
        // A null perch tells GiveSelfPath there is nowhere to go.
        pos = Vector3.zero;
        rotation = Quaternion.identity;
        perch = null;
      }
    }
  }
}
