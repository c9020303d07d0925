/*
 * Drives a normalized 0-to-1 progress over _animationTime seconds through an AnimationCurve and
 * passes each sampled value to the callback registered with SetAction. Updates come either from a
 * coroutine started on the host MonoBehaviour or from the caller invoking ManualUpdate each frame.
 * In Coroutine mode SetAction must run first, because the play methods otherwise return silently.
 * Normal animations clamp and fire the finished callback at either end, while Loop and PingPong
 * run until Stop and fire the looped callback at each wrap or bounce.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
	[Serializable]
	public class AnimatedProperty
	{
		/// <summary>
		/// In Manual mode the play methods only set flags, and progress moves only when
		/// ManualUpdate is called.
		/// </summary>
		public enum UpdateMode
		{
			Coroutine,
			Manual
		}

		enum AnimBehaviour
		{
			Normal,
			Loop,
			PingPong
		}

		[SerializeField]
		AnimationCurve _animationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

		[SerializeField]
		float _animationTime = 0.5f;

		[SerializeField]
		AnimBehaviour _animBehaviour;

		[SerializeField]
		bool _respectTimeScale = true;

		/// <summary>
		/// Normalized time, advanced by deltaTime / _animationTime per update: a 0.5 s animation at
		/// 60 fps gains about 0.033 a frame and ends after 30 frames.
		/// </summary>
		float _progress;
		Coroutine _animCoroutine;
		bool _playingForward;
		bool _pingPongingForward;
		bool _isPlaying;
		UpdateMode _updateMode = UpdateMode.Coroutine;
		MonoBehaviour _behaviour;
		Action<float> _progressUpdatedCallback;
		Action _animFinishedCallback;
		Action _animLoopedCallback;
		float _currentValue;

		public float AnimationTime { get { return _animationTime; } }
		public bool IsPlaying { get { return _isPlaying; } }
		public bool IsPlayingForward { get { return _playingForward; } set { _playingForward = value; } }

		public void SetUpdateMode(UpdateMode mode)
		{
			_updateMode = mode;
		}

		public void SetAction(MonoBehaviour behaviour, Action<float> callback, Action finishedCallback = null, Action loopedCallback = null)
		{
			_progress = 0.0f;
			_behaviour = behaviour;
			_progressUpdatedCallback = callback;
			_animFinishedCallback = finishedCallback;
			_animLoopedCallback = loopedCallback;
		}

		public void SetAnimationTime(float time)
		{
			_animationTime = time;
		}

		public void Reset()
		{
			_progress = 0.0f;
		}

		public void ResetTo(float progress)
		{
			_progress = progress;
		}

		/// <summary>
		/// Maps any time into the curve's 0-1 domain the way the behaviour would, without touching
		/// playback state; for PingPong, 1.25 samples the curve at 0.75.
		/// </summary>
		public float SampleCurve(float sampleTime)
		{
			switch(_animBehaviour)
			{
				case AnimBehaviour.Normal:
					sampleTime = Mathf.Clamp01(sampleTime);
					break;
				case AnimBehaviour.Loop:
					sampleTime = Mathf.Repeat(sampleTime, 1.0f);
					break;
				case AnimBehaviour.PingPong:
					sampleTime = Mathf.PingPong(sampleTime, 1.0f);
					break;
			}

			return _animationCurve.Evaluate(sampleTime);
		}

		/// <summary>
		/// Progress is not reset, so playback continues from where it stopped; call Reset or
		/// ResetTo to choose the start.
		/// </summary>
		public void PlayForwards()
		{
			if(_updateMode == UpdateMode.Coroutine && _behaviour == null)
			{
				return;
			}

			if(_animationTime <= 0.0f)
			{
				UnityEngine.Debug.LogErrorFormat("PlayfulPropertyAnimation has an AnimationTIme <= 0!");
				return;
			}

			_playingForward = true;
			_pingPongingForward = true;
			_isPlaying = true;
			_currentValue = _animationCurve.Evaluate(0.0f);

			switch(_updateMode)
			{
				case UpdateMode.Coroutine:

					// Stops a previous run so that two coroutines don't both advance _progress in
					// the same frame.
					if(_animCoroutine != null)
					{
						_behaviour.StopCoroutine(_animCoroutine);
					}
					_animCoroutine = _behaviour.StartCoroutine(DoAnimRoutine());
					break;
			}
		}

		public void PlayBackwards()
		{
			if(_updateMode == UpdateMode.Coroutine && _behaviour == null)
			{
				return;
			}

			if(_animationTime <= 0.0f)
			{
				UnityEngine.Debug.LogErrorFormat("PlayfulPropertyAnimation has an AnimationTIme <= 0!");
				return;
			}

			if(_animBehaviour != AnimBehaviour.Normal)
			{
				//you can only do backwards on normal animations
				return;
			}

			_playingForward = false;
			_pingPongingForward = false;
			_isPlaying = true;

			switch(_updateMode)
			{
				case UpdateMode.Coroutine:

					if(_animCoroutine != null)
					{
						_behaviour.StopCoroutine(_animCoroutine);
					}

					_animCoroutine = _behaviour.StartCoroutine(DoAnimRoutine());
					break;
			}
		}

		public void Stop()
		{
			if(_behaviour == null)
			{
				return;
			}

			_isPlaying = false;

			switch(_updateMode)
			{
				case UpdateMode.Coroutine:

					if(_animCoroutine == null)
					{
						return;
					}

					_behaviour.StopCoroutine(_animCoroutine);
					_animCoroutine = null;
					break;
			}
		}

		/// <summary>
		/// Advances one frame and returns the curve value; a finished Normal animation just returns
		/// its last value.
		/// </summary>
		public float ManualUpdate()
		{
			if(!HasAnimFinished())
			{
				InternalUpdate();
			}

			return _currentValue;
		}

		IEnumerator DoAnimRoutine()
		{
			while(!HasAnimFinished())
			{
				InternalUpdate();
				yield return null;
			}
		}

		/// <summary>
		/// The progress callback runs before the finished check, so the end value is delivered
		/// before the finished callback.
		/// </summary>
		void InternalUpdate()
		{
			float progress = GetProgress();
			_currentValue = _animationCurve.Evaluate(progress);

			if(_progressUpdatedCallback != null)
			{
				_progressUpdatedCallback(_currentValue);
			}

			if(HasAnimFinished())
			{
				_isPlaying = false;

				if(_animFinishedCallback != null)
				{
					_animFinishedCallback();
				}
			}
		}

		bool HasAnimFinished()
		{
			if(_animBehaviour == AnimBehaviour.Loop || _animBehaviour == AnimBehaviour.PingPong)
			{
				return false;
			}

			if(_playingForward)
			{
				return _progress >= 1.0f;
			}
			
			return _progress <= 0.0f;
		}

		/// <summary>
		/// Loop example going forward: prevP 0.98 and new progress 1.01 wrap to 0.98 and 0.01, and
		/// that drop fires the looped callback. PingPong from 0.98 to 1.01 samples 0.98 then 0.99,
		/// so a falling value while bouncing forward flips direction and fires it.
		/// </summary>
		float GetProgress()
		{
			float retP = 0.0f;
			float prevP = _progress;

			if(_playingForward)
			{
				_progress = (_respectTimeScale ? Time.deltaTime : Time.unscaledDeltaTime) / _animationTime + _progress;
			}
			else
			{
				_progress = _progress - (_respectTimeScale ? Time.deltaTime : Time.unscaledDeltaTime) / _animationTime;
			}

			switch(_animBehaviour)
			{
				case AnimBehaviour.Normal:
					{
						// Storing the clamped value keeps _progress exactly at 0 or 1 at the ends,
						// which HasAnimFinished tests.
						retP = Mathf.Clamp01(_progress);
						_progress = retP;
					}
					break;
				case AnimBehaviour.Loop:
					{
						retP = Mathf.Repeat(_progress, 1.0f);

						float prevPSample = Mathf.Repeat(prevP, 1.0f);

						if((_playingForward && prevPSample > retP) || (!_playingForward && prevPSample < retP))
						{
							if(_animLoopedCallback != null)
							{
								_animLoopedCallback();
							}
						}
					}
					break;
				case AnimBehaviour.PingPong:
					{
						float prevPSample = Mathf.PingPong(prevP, 1.0f);
						retP = Mathf.PingPong(_progress, 1.0f);

						if((_pingPongingForward && prevPSample > retP) || (!_pingPongingForward && prevPSample < retP))
						{
							_pingPongingForward = !_pingPongingForward;

							if(_animLoopedCallback != null)
							{
								_animLoopedCallback();
							}
						}
					}							
					break;
			}

			return retP;
		}
	}
}
