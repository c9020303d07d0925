/*
 * Counts as locked while it holds at least one UnityEngine.Object, and calls the constructor's
 * callback, if given, whenever CheckLocks sees the state change. AddLock, RemoveLock and
 * RemoveAllLocks call CheckLocks themselves. Destroyed objects compare equal to null in Unity and
 * are pruned only inside CheckLocks, so callers must call it to notice holders that were
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
	/// <summary>
	/// Block when some UnityEngine.Objects exist
	/// </summary>
	public class ExistenceLock
	{
		/// <summary>
		/// With duplicates allowed, List.Remove drops one occurrence, so each AddLock needs its own
		/// RemoveLock.
		/// </summary>
		public bool AllowDuplicates;

		private List<UnityEngine.Object> _lockList = new List<UnityEngine.Object>();
		Action<bool> _onLockStatusChanged;
		/// <summary>
		/// Last state reported; it starts false, so the first lock reports true.
		/// </summary>
		bool _wasLocked;

		public ExistenceLock(Action<bool> changedCallback)
		{
			_onLockStatusChanged = changedCallback;
		}

		public bool IsLocked 
		{
			get
			{
				// Counts destroyed entries until CheckLocks prunes them.
				return _lockList.Count > 0;
			}
		}

		public object NumLocks
		{
			get
			{
				return _lockList.Count;
			}
		}

		public void DebugLocks()
		{
			for(int i = 0; i < _lockList.Count; ++i)
			{
				var obj = _lockList[i];

				if(obj == null)
				{
					continue;
				}
			}
		}

		public bool CheckLocks()
		{
			// Walks backwards so that RemoveAt doesn't shift an unchecked entry into the current
			// index.
			for(int i = _lockList.Count - 1; i >= 0; --i)
			{
				if(_lockList[i] == null)
				{
					_lockList.RemoveAt(i);
				}
			}

			bool locked = IsLocked;

			if(locked != _wasLocked && _onLockStatusChanged != null)
			{
				_wasLocked = locked;
				_onLockStatusChanged(locked);
			}

			return locked;
		}

		public bool HasLock(UnityEngine.Object obj)
		{
			return obj != null && _lockList.Contains(obj);
		}

		public bool HasLockOfType(Type type)
		{
			for(int i = 0; i < _lockList.Count; ++i)
			{
				// Exact type match; subclasses of type do not count.
				if(_lockList[i].GetType() == type)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasLockWithName(string nameToCheck)
		{
			if(string.IsNullOrEmpty(nameToCheck))
			{
				return false;
			}

			for(int i = 0; i < _lockList.Count; ++i)
			{
				if(_lockList[i] == null)
				{
					continue;
				}

				if(string.Compare(_lockList[i].name, nameToCheck, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasLockWithPath(string pathToCheck)
		{
			if(string.IsNullOrEmpty(pathToCheck))
			{
				return false;
			}

			for(int i = 0; i < _lockList.Count; ++i)
			{
				bool equal = false;

				if(_lockList[i] == null)
				{
					continue;
				}

				// Only components are compared, by their GameObject's path; other objects are
				// skipped.
				UnityEngine.Component comp = _lockList[i] as UnityEngine.Component;

				if(comp != null)
				{
					Transform trans = comp.transform;

					if(trans == null)
					{
						continue;
					}

					equal = string.Compare(SceneUtility.GetTransformPath(trans.gameObject), pathToCheck, System.StringComparison.OrdinalIgnoreCase) == 0;
				}
				else
				{
					continue;
				}

				if(equal)
				{
					return true;
				}
			}

			return false;
		}

		public void AddLock(UnityEngine.Object obj)
		{
			if(obj == null || (!AllowDuplicates && _lockList.Contains(obj)))
			{
				return;
			}

			_lockList.Add(obj);
			CheckLocks();
		}

		public void RemoveLock(UnityEngine.Object obj)
		{
			if(obj == null)
			{
				return;
			}

			_lockList.Remove(obj);
			CheckLocks();
		}

		public void RemoveAllLocks()
		{
			_lockList.Clear();
			CheckLocks();
		}
	}
}
