/*
 * Holds one application-wide event node on a lazily created, persistent object. Reading Node
 * creates the object if needed. Removing handlers and sending events do nothing until it exists.
 */
using UnityEngine;
using Playful.Unity.Events;
using Playful.Unity.Utility;

namespace Playful.SuperLucky.Global
{
	public class ApplicationEvents : MonoBehaviour
	{
		private readonly EventNode _node = new EventNode();
		private static ApplicationEvents _instance;

		private static void EnsureInstance()
		{
			if (_instance == null)
			{
				_instance = new GameObject("_ApplicationEvents").AddComponent< ApplicationEvents >();
				DontDestroyOnLoad(_instance.gameObject);
			}
		}
		
		/// <summary>
		/// Each access ensures the instance exists, so subscribing through Node always succeeds.
		/// </summary>
		public static EventNode Node                
		{ 
			get 
			{
				EnsureInstance();
				return _instance._node; 
			}
		}

		public static bool HasInstance
		{
			get { return _instance != null; }
		}

		public static void RemoveEventHandler<T>(System.Action<T> callback)
		{
			if (_instance == null)
			{
				return;
			}
			_instance._node.RemoveEventHandler(callback);
		}

		public static void SendEventThreadSafe( object e )
		{
			if (_instance == null)
			{
				return;
			}
			// The event is queued and sent later on the main thread, so handlers never run on the
			// calling thread.
			ThreadSafeCallback.RunOnMainThread(() =>
			{
				_instance._node.SendEvent(e);
			});
		}
	}
}
