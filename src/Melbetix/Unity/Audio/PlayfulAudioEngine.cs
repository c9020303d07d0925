using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Playful.SuperLucky.Global;
using UnityEngine;
using Playful.Core.Pool;
using Playful.Unity.Debug;

namespace Playful.Unity.Audio
{
	/// <summary>
	/// Abstract base for the audio layer; every method here is a no-op or returns false/0 until a
	/// subclass overrides it.
	/// </summary>
	public abstract class PlayfulAudioEngine : MonoBehaviour
	{
		/// <summary>
		/// Only written through the protected Instance setter and cleared in OnDestroy, so callers
		/// must handle null.
		/// </summary>
		private static PlayfulAudioEngine _instance;

		public static PlayfulAudioEngine Instance {
			get { return _instance; }
			protected set { _instance = value; }
		}

		protected bool _useAudioObjectPool = true;
		protected ObjectPool<PlayfulAudioObject> _pooledObjects;
		protected ObjectPool<PlayfulAudioObject> _pooledObjectsEnvironmentAware;

		public bool IsSuspended { get; protected set; }

		protected int _currentBeatsPerBar;
		protected bool _isShuttingDown = false;

		[Header("Managed Async Banks")]
		[Tooltip("These banks will be async loaded by code at an appropriate time")]
		[SerializeField] List<AK.Wwise.Bank> _managedAsyncBanks = new List<AK.Wwise.Bank>();
		List<uint> _outstandingManagedAsyncBankLoadingIDs = new List<uint>();
		static readonly System.Threading.Mutex _managedAsyncBankLoadingMutex = new System.Threading.Mutex();
		Stopwatch _managedAsyncBankLoadingStopwatch = new Stopwatch();
		public bool AllManagedAsyncBanksAreLoaded { get; private set; }

		/// <summary>
		/// Music playback rates are defined relative to this baseline.  For example, a music track created with a baseline
		/// tempo of 60bpm would be played back at 2X the specified tempo, if the global music speed was set to 120bpm.
		/// </summary>
		public const float GlobalBaselineTempoBPM = 60.0f;
		protected float _currentTempoBPM = GlobalBaselineTempoBPM;
		public float CurrentTempoBPM { get { return _currentTempoBPM; } }
		public float CurrentBeatsPerBar { get { return _currentBeatsPerBar; } }

		/// <summary>
		/// Bake in the update rate of the music in terms of bars, at the specified time signature, receiving the tempo in beats per minute.
		/// The normalized value will be adjusted based on the ratio between the current tempo, and the specified baseline tempo.
		/// </summary>
		/// <returns>A normalized value, as a function of bar progression, used to update the music's position over time relative to the
		/// specified music's tracking tempo.</returns>
		public float GetNormalizedMusicPlaybackTempo(float baselineBPM)
		{
			// A negative baseline falls back to 60 bpm; zero is not caught and divides to infinity
			// or NaN.
			if(baselineBPM < 0.0f)
				baselineBPM = GlobalBaselineTempoBPM;

			// Example: current tempo 120 over baseline 60 gives 2.0, meaning twice the authored
			// speed.
			return _currentTempoBPM / baselineBPM;
		}

		/// <summary>
		/// You must override this method and return whether the engine is ready to play audio.
		/// i.e.  the sound engine and audio content are completely initialized.
		/// </summary>
		public virtual bool IsReady ()
		{
			return false;
		}

		/// <summary>
		/// Determines whether the sound issues an event based on audio name.
		/// </summary>
		/// <returns>The audio event.</returns>
		/// <param name="eventName">Event name.</param>
		public virtual bool IsAudioEvent(string eventName)
		{
			return false;
		}
		
		/// <summary>
		/// Try to determine if the specified event that may currently be playing on any object.
		/// Note that event IDs will be recycled eventually, so you should first check for the event being
		/// valid using CheckEvent.
		/// </summary>
		/// <param name="eventID">Unique event ID to check if currently playing.</param>
		public virtual bool CheckEvent(uint eventID)
		{
			return false;
		}

		public virtual bool CheckEvent(uint eventID, string eventName)
		{
			return false;
		}

		public virtual void SuspendEngine(bool renderAnyways)
		{
		}

		public virtual void ResumeEngine ()
		{
		}

		public virtual void LocalizeAudio ()
		{
		}

		/// <summary>
		/// Pools are built only when _useAudioObjectPool is true at Awake; set it beforehand or
		/// GetObject falls back to unpooled objects.
		/// </summary>
		protected virtual void Awake ()
		{
			AllManagedAsyncBanksAreLoaded = false;
			if (_useAudioObjectPool) {
				// Two separate pools exist so an object from one is never handed out as the other
				// kind; ReturnToPool routes back by EnvironmentAware.
				_pooledObjects = new ObjectPool<PlayfulAudioObject> (CreateAudioObject, ResetAudioObjectInternal, 100, 5);
				_pooledObjectsEnvironmentAware = new ObjectPool<PlayfulAudioObject> (CreateAudioObjectEnvironmentAware, ResetAudioObjectInternal, 100, 5);
			}
		}

		private PlayfulAudioObject CreateAudioObject ()
		{
			PlayfulAudioObject audioObject = CreateAudioObjectInternal ("pooled", true);

			if (audioObject == null)
				return null;

			audioObject.transform.parent = transform;
			audioObject.transform.position = Vector3.zero;
			// Pooled objects start inactive under the engine so they stay idle until handed out.
			audioObject.gameObject.SetActive(false);

			return audioObject;
		}

		private PlayfulAudioObject CreateAudioObjectEnvironmentAware ()
		{
			PlayfulAudioObject audioObject = CreateAudioObjectInternal ("pooled", true, true);
			if (audioObject == null)
				return null;

			audioObject.transform.parent = transform;
			audioObject.transform.position = Vector3.zero;
			audioObject.gameObject.SetActive (false);

			return audioObject;
		}
		protected virtual PlayfulAudioObject CreateAudioObjectInternal (string soundName = "", bool pooled = true, bool envAware = false)
		{
			return null;
		}

		/// <summary>
		/// Returns an object to a neutral state: inactive, reparented to the engine, unit scale and
		/// cleared callback.
		/// </summary>
		protected virtual void ResetAudioObjectInternal (PlayfulAudioObject pao)
		{
			if (pao == null)
				return;

			pao.gameObject.SetActive (false);
			pao.transform.parent = transform;
			pao.transform.localScale = Vector3.one;
			pao.Reset ();

		}

		public virtual void Initialize (PlayfulAudioObject pao)
		{
		}

		protected PlayfulAudioObject GetObject (string soundName = "generic")
		{
			// With no game configuration or no active level settings, audio defaults to
			// environment aware.
			bool isEnvironmentAware = (GameConfiguration.Instance == null || GameConfiguration.Instance.ActiveLevelSettings == null) 
										|| GameConfiguration.Instance.ActiveLevelSettings.UseEnvironmentAwareAudio;
			string name = String.Format ("WWise Event (env aware {1}) '{0}'", soundName, isEnvironmentAware);
			PlayfulAudioObject melbetixAudioObject = null;
			if (!isEnvironmentAware && _pooledObjects != null) {
				// Assumes the pool returns an object; a null result from CreateAudioObjectInternal
				// would throw when the name is set.
				melbetixAudioObject = _pooledObjects.GetObject ();
				melbetixAudioObject.name = name;
			} else if (isEnvironmentAware && _pooledObjectsEnvironmentAware != null) {
				melbetixAudioObject = _pooledObjectsEnvironmentAware.GetObject ();
				melbetixAudioObject.name = name;
			} else {
				// Without the matching pool an unpooled object is created, and ReturnToPool later
				// destroys it instead of releasing it.
				melbetixAudioObject = CreateAudioObjectInternal (name, false);
			}

			return melbetixAudioObject;
		}

		public void ReturnToPool (PlayfulAudioObject pao)
		{
			// Routing depends on EnvironmentAware, so that flag must match the pool the object
			// came from.
			if (!pao.EnvironmentAware && _pooledObjects != null) {
				_pooledObjects.ReleaseObject (pao);
			} else if (pao.EnvironmentAware && _pooledObjectsEnvironmentAware != null) {
				_pooledObjectsEnvironmentAware.ReleaseObject (pao);
			}else {
				Destroy (pao.gameObject);
			}
		}
			
		public virtual uint PlayfulAudioObjectCall (string eventName, Transform parent, Action onFinish)
		{
			return 0;
		}

		public virtual uint PlayEventOn(string eventName, Transform parent, out PlayfulAudioObject audioObject, Action onFinish)
		{
			audioObject = null;
			return 0;
		}

		public virtual uint PlayMusicEvent (string eventName, float fadeInDuration)
		{
			return 0;
		}

		public virtual uint PlayEventAt (string eventName, Vector3 worldPos, out PlayfulAudioObject audioObject, Action onFinish = null)
		{
			audioObject = null;
			return 0;
		}

		public virtual uint PlayEvent(string eventName, Action onFinish)
		{
			return 0;
		}

		public virtual void SetState(string stateGroup, string stateName)
		{
		}

		public virtual uint SetRTPCValue (string valueName, float newValue, GameObject go)
		{
			return 0;
		}

		public virtual void StopEvent(uint id, float fadeDuration)
		{
		}

		public virtual void StopAll ()
		{
		}

		public virtual void StopAllWithFade (float fadeDuratino)
		{
		}

		public virtual void StopAllOn (GameObject go)
		{
		}

		public virtual void StopMusicWithFade (float fadeDuration)
		{
		}

		public virtual void StopAllButMusic ()
		{
		}

		public virtual void RegisterListener(GameObject listener)
		{
		}

		void OnApplicationQuit()
		{
			// Set on quit so subclasses can tell shutdown apart from normal teardown.
			_isShuttingDown = true;
		}

		void OnDestroy()
		{
			_instance = null;
		}

		protected bool TryPlayOverride(string eventName)
		{
			return false;
		}

		/// <summary>
		/// This method is asynchronous (yields to wait) until banks are loaded.  If you don't want to wait, handing it off to a coroutine or
		/// scheduler of some kind, consider AreAllManagedAsyncBanksLoaded combined with LoadAllManagedAsyncBanksFireAndForget
		/// </summary>
		public IEnumerator LoadAllManagedAsyncBanks()
		{
			LoadAllManagedAsyncBanksFireAndForget();

			while (!AreAllManagedAsyncBanksLoaded())
				yield return null;
		}

		public bool HasStartedAsyncBankLoad()
		{
			// Only true while loads are outstanding; once every callback has arrived the list is
			// empty again and this returns false.
			return _outstandingManagedAsyncBankLoadingIDs.Count > 0;
		}

		public bool AreAllManagedAsyncBanksLoaded()
		{
			// Polls the bank manager directly, so it can report true before the callback has set
			// AllManagedAsyncBanksAreLoaded.
			if (AllManagedAsyncBanksAreLoaded)
				return true;

			for (int i = 0; i < _managedAsyncBanks.Count; i++)
			{
				// A bank that failed to load also counts as done here.
				if (!AkBankManager.IsBankLoadedOrError(_managedAsyncBanks[i].name))
					return false;
			}

			return true;
		}

		public void LoadAllManagedAsyncBanksFireAndForget()
		{
			if (AllManagedAsyncBanksAreLoaded)
				return;

			if (_managedAsyncBanks == null)
			{
				DebugPlayful.LogError("PlayfulAudioEngine:LoadAllManagedAsyncBanks - ManagedAsyncBanks is null");
				return;
			}

			// Restarted on each call that reaches this point; it stops only when the last
			// outstanding callback arrives.
			_managedAsyncBankLoadingStopwatch.Reset();
			_managedAsyncBankLoadingStopwatch.Start();

			// Build out complete list first.  If multiple banks that are included in this list call back in a single frame, we need to be sure we've added all before processing
			for (int i = 0; i < _managedAsyncBanks.Count; i++)
			{
				if (!AkBankManager.IsBankLoadedOrError(_managedAsyncBanks[i].name))
				{
					// A bank that is neither loaded nor loading is added once per call, so
					// repeated calls before completion can add duplicate IDs.
					_outstandingManagedAsyncBankLoadingIDs.Add((uint)_managedAsyncBanks[i].ID);
				}
			}

			for (int i = 0; i < _managedAsyncBanks.Count; i++)
			{
				if (!AkBankManager.IsBankLoadedOrError(_managedAsyncBanks[i].name))
				{
					_managedAsyncBanks[i].LoadAsync(ManagedAsyncBankCallback);
					// A load that is not in progress after LoadAsync will get no callback, so its
					// ID is dropped here to keep the count reachable.
					if (!AkBankManager.IsBankLoading(_managedAsyncBanks[i].name))
					{
						// If we can't asynchronously load, likely a synchronous bank load
						_outstandingManagedAsyncBankLoadingIDs.Remove((uint)_managedAsyncBanks[i].ID);
					}
				}
				else
				{
					// Already loaded, no call back is given
					_outstandingManagedAsyncBankLoadingIDs.Remove((uint)_managedAsyncBanks[i].ID);
				}
			}
		}

		/// <summary>
		/// May run off the main thread, hence the mutex around the outstanding list.
		/// </summary>
		void ManagedAsyncBankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie)
		{
			_managedAsyncBankLoadingMutex.WaitOne();

			// An unknown ID is logged and ignored so a stray callback cannot flip the loaded flag.
			int index = _outstandingManagedAsyncBankLoadingIDs.FindIndex(x => x == in_bankID);
			if (index < 0)
			{
				DebugPlayful.LogErrorFormat("PlayfulAudioEngine:ManagedAsyncBankCallback - BankID '{0}' not found in list of outstanding loading IDs", in_bankID);
				// Every exit must release the mutex or later callbacks block forever.
				_managedAsyncBankLoadingMutex.ReleaseMutex();
				return;
			}

			// A failed bank is still removed below, so "all loaded" means every bank finished, not
			// that every bank succeeded.
			if (in_eLoadResult != AKRESULT.AK_Success)
			{
				DebugPlayful.LogErrorFormat("PlayfulAudioEngine:ManagedAsyncBankCallback - BankID '{0}' failed to load", in_bankID);
			}

			_outstandingManagedAsyncBankLoadingIDs.RemoveAt(index);
			if (_outstandingManagedAsyncBankLoadingIDs.Count <= 0)
			{
				// Set only by this callback, so if every bank was removed without a callback the
				// flag stays false; LoadAllManagedAsyncBanks also polls the bank manager directly.
				AllManagedAsyncBanksAreLoaded = true;

				_managedAsyncBankLoadingStopwatch.Stop();
			}

			_managedAsyncBankLoadingMutex.ReleaseMutex();
		}
	}
}
