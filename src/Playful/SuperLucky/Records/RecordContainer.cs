/*
 * Maps record IDs to Record objects for one container, creating a record the first time its ID is
 * asked for.
 */
using System.Collections.Generic;

namespace Playful.SuperLucky.Records
{
	/// <summary>The records of one level (or of the profile), by record ID.</summary>
	public class RecordContainer
	{
		private readonly Dictionary<string, Record> _records = new Dictionary<string, Record>();

		public RecordContainer(string id)
		{
			ID = id;
		}

		public string ID { get; private set; }
		public int RecordCount { get { return _records.Count; } }

		public IEnumerable<KeyValuePair<string, Record>> EachRecord
		{
			get
			{
				foreach (KeyValuePair<string, Record> kvp in _records)
				{
					yield return kvp;
				}
			}
		}

		public Record GetOrCreateRecord(string id)
		{
			Record result;
			// A repeated ID returns the same Record; a new one is given this container as its
			// Container.
			if (!_records.TryGetValue(id, out result))
			{
				result = new Record(this, id);
				_records[id] = result;
			}
			return result;
		}
	}
}
