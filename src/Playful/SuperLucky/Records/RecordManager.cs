/*
 * Keeps the record containers by ID, creating each one on first request. It also stores an
 * initialization state that other code reads and sets through GetState and SetState.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Storage;

namespace Playful.SuperLucky.Records
{
	/// <summary>All saved containers (the profile and each level) and the state of the save read.</summary>
	public class RecordManager
	{
		private readonly Dictionary<string, RecordContainer> _containers = new Dictionary<string, RecordContainer>();
		/// <summary>
		/// Holds the default value of InitializationState until SetState is called.
		/// </summary>
		private InitializationState _state;

		public int ContainerCount { get { return _containers.Count; } }

		public IEnumerable<KeyValuePair<string, RecordContainer>> EachContainer
		{
			get
			{
				foreach (KeyValuePair<string, RecordContainer> kvp in _containers)
				{
					yield return kvp;
				}
			}
		}

		public InitializationState GetState()
		{
			return _state;
		}

		public void SetState(InitializationState state)
		{
			_state = state;
		}

		public RecordContainer GetOrCreateRecordContainer(string id)
		{
			RecordContainer result;
			// Each ID maps to one container, so every caller asking for the same ID shares it.
			if (!_containers.TryGetValue(id, out result))
			{
				result = new RecordContainer(id);
				_containers[id] = result;
			}
			return result;
		}
	}
}
