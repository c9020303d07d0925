using UnityEngine;

namespace Playful.Unity.Events
{
	/// <summary>
	/// Holds a process-wide EventNode: reading Node creates a '_GlobalEvents' object if none
	/// exists, while HasInstance checks without creating one.
	/// </summary>
	public class GlobalEvents : MonoBehaviour 
	{
		private static GlobalEvents _instance;

		public static bool HasInstance
		{
			get { return _instance != null; }
		}

		public static EventNode Node
		{
			get { return Instance.Events; }
		}
	    
		private static GlobalEvents Instance
		{
			get
			{
				// Unity's null check treats a destroyed instance as missing, so a fresh one is
				// made.
				if (_instance == null)
				{
					_instance = (new GameObject("_GlobalEvents")).AddComponent<GlobalEvents>();
				}
				return _instance;
			}
		}

		private EventNode _events = new EventNode();
		public EventNode Events
		{
			get { return _events; }
		}

	    private void Awake()
	    {
            if (_instance == null)
            {
                _instance = this;
            }
	    }
	}
}
