/*
 * Moves a platform back and forth between a start and an end point with sine easing, pausing at
 * each end. Simulate keeps _progress in 0..1 along with a direction flag and counts down a delay
 * at each end. Partway through the delay it fires a fall warning with rumble and shake, then
 * resumes travel, sending platform action events at each phase change. Start must run first, since
 * it creates the anchor objects that Simulate lerps between.
 */
using UnityEngine;
using LT;
using Playful.Unity.Audio;

public class PlatformMoving : Platform
{
	public GameObject StartPoint;
	public GameObject EndPoint;
	public float TranslationTime = 1f;
	public float ForwardDelay = 1f;
	public float BackwardDelay = 1f;
	public float FallWarningDelay = 1f;
	public bool IgnoreDelayOnFirstMove;
	public bool MusicSetsPlaybackSpeed;
	private float _playbackSpeed = 1f;
	
	public bool ShakePosition;
	public float ShakeLerpSpeed = 10f;
	public float ShakeInterval = 0.1f;
	public float FallWarningShakeRadius = 0.5f;
	
	public string UpEffect;
	public string DownEffect;
	public string FallWarningEffect;
	public string RumbleUpEffect;
	public string RumbleDownEffect;
	
	private Transform _initialPosition;
	private Transform _endPosition;
	private float _progress = 0f;
	/// <summary>
	/// Seconds left to wait at an end; while this is positive the platform holds at that end.
	/// </summary>
	private float _currentDelayCounter = 0f;
	/// <summary>
	/// True while heading from start to end.
	/// </summary>
	private bool _progressDirection = false;
	private Vector3 _shake = Vector3.zero;
	private float _nextShake = 0f;
	/// <summary>
	/// Starts true so no warning fires before the first end is reached; it is reset to false at
	/// each end.
	/// </summary>
	private bool _warningTriggered = true;
	private bool _shaking;

	/// <summary>
	/// Creates fixed anchors under the platform's parent so the endpoints do not move with the
	/// platform. The start falls back to the current position, while EndPoint has no fallback and
	/// must be assigned.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameObject start = new GameObject(name + " Start Position");
		start.transform.position = StartPoint != null ? StartPoint.transform.position : transform.position;
		start.transform.parent = transform.parent;
		_initialPosition = start.transform;
        GroupActivationMember.Remove(start);
        
		GameObject end = new GameObject(name + " End Position");
		end.transform.position = EndPoint.transform.position;
		end.transform.parent = transform.parent;
		_endPosition = end.transform;
        GroupActivationMember.Remove(end);
	}

	protected override void OnPauseChange(bool state)
	{
		base.OnPauseChange(state);
	}

	protected override void Simulate(float deltaTime)
	{
		if (_endPosition == null) return;
		if (_initialPosition == null) return;
		
		// Music tempo scales both the delay countdown and the travel speed.
		if (MusicSetsPlaybackSpeed)
		{
			_playbackSpeed = PlayfulAudio.GetNormalizedMusicPlaybackTempo(-1);
		}

		if (_currentDelayCounter > 0f)
		{
			_currentDelayCounter -= deltaTime * _playbackSpeed;
			
			// Fires once per wait, when the remaining delay drops below FallWarningDelay; if
			// FallWarningDelay is at least the delay, this happens on the wait's first frame.
			if (!_warningTriggered && _currentDelayCounter < FallWarningDelay)
			{
				_warningTriggered = true;

				if (InVisualRange)
				{
					EffectUtil.PlayEffect(this, FallWarningEffect);

					if (_progressDirection)
					{
						EffectUtil.PlayEffect(this, RumbleUpEffect);
					}
					else
					{
						EffectUtil.PlayEffect(this, RumbleDownEffect);
					}
				}
				
				_shaking = true;
				Events.SendEvent(new PlatformMovingFallWarningEvent(this));
				Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginRumble));
			}
			
			// The overshoot below zero is carried into _progress in the travel direction.
			if (_currentDelayCounter < 0f)
			{
				if (_progressDirection)
				{
					_progress -= _currentDelayCounter;
					
					if (InVisualRange)
					{
						EffectUtil.PlayEffect(this, UpEffect, true);
					}

					Events.SendEvent(new PlatformMovingRiseEvent(this));
				}
				else
				{
					_progress += _currentDelayCounter;
					
					if (InVisualRange)
					{
						EffectUtil.PlayEffect(this, DownEffect, true);
					}
				}
				Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
				Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovementTranslation));
			}
		}
		else
		{
			// Progress per frame is deltaTime over TranslationTime: 0.1 s with TranslationTime 2
			// moves 0.05.
			float translationAmount = deltaTime / TranslationTime;
			translationAmount *= _playbackSpeed;
			if (_progressDirection)
			{
				_progress += translationAmount;

				if (_progress > 1f)
				{
					_warningTriggered = false;
					// Overshoot past an end is reflected back, so 1.1 becomes 0.9, and the
					// platform then waits BackwardDelay.
					_progress = 1f - (_progress - 1f);
					_progressDirection = false;
					_currentDelayCounter = BackwardDelay;
					Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
					Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementTranslation));
				}
			}
			else
			{
				_progress -= translationAmount;
				
				if (_progress < 0f)
				{
					_warningTriggered = false;
					_progress = -_progress;
					_progressDirection = true;

					// Only the first arrival at the start can skip ForwardDelay.
					if (IgnoreDelayOnFirstMove)
					{
						IgnoreDelayOnFirstMove = false;
					}
					else
					{
						_currentDelayCounter = ForwardDelay;
					}
					Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
					Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementTranslation));
				}
			}
		}

		float progress;
		
		// While waiting, the platform is pinned exactly at the end it reached, whatever the
		// reflected _progress holds.
		if (_currentDelayCounter > 0f)
		{
			if (_progressDirection)
			{
				progress = 0f;
			}
			else
			{
				progress = 1f;
			}
		}
		else
		{
			progress = _progress;
		}
		
		Vector3 pos = Vector3.Lerp(_initialPosition.position, _endPosition.position, HelperFunctions.CalculateSineLerpProgress(progress));
		Vector3 final = Vector3.zero;
		
		// Shake applies only during the warning window; leaving the window zeroes the offset and
		// sends OnEndRumble once.
		if (ShakePosition)
		{
			if (_warningTriggered && _currentDelayCounter < FallWarningDelay && _currentDelayCounter > 0f)
			{
				if (Time.time > _nextShake)
				{
					_nextShake = Time.time + ShakeInterval;
					_shake = Random.insideUnitSphere*FallWarningShakeRadius;
				}
			}
			else
			{
				_shake.Set(0f, 0f, 0f);
				if (_shaking)
				{
					_shaking = false;
					Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndRumble));
				}
			}
			// Because final starts at zero, this scales the random offset by ShakeLerpSpeed *
			// Time.deltaTime, which Lerp clamps to 1.
			final = Vector3.Lerp(final, _shake, ShakeLerpSpeed*Time.deltaTime);
		}

		SetPosition(pos + final);		
	}

	void OnDrawGizmos()
	{
		if(StartPoint != null && EndPoint != null)
		{
			Gizmos.DrawLine(StartPoint.transform.position, EndPoint.transform.position);
		}
	}
}
