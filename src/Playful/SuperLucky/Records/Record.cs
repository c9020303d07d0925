/*
 * Holds one record's elements and buckets in two dictionaries keyed by string ID, and the
 * get-or-create methods map each ID to a single object. IsDirty is raised by MarkDirty and
 * recomputed from the element states by ValidateDirty.
 */
using System.Collections.Generic;

namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// The saved state of one object root (or one stats owner): its elements and a TableBucket per
	/// permanence.
	/// </summary>
	public class Record
	{
		private readonly Dictionary<string, TableBucket> _buckets = new Dictionary<string, TableBucket>();
		private readonly Dictionary<string, RecordElement> _elements = new Dictionary<string, RecordElement>();

		public Record(RecordContainer container, string id)
		{
			Container = container;
			ID = id;
		}

		public RecordContainer Container { get; private set; }
		public string ID { get; private set; }
		public bool IsDirty { get; private set; }

		public IEnumerable<KeyValuePair<string, RecordElement>> EachElement
		{
			get
			{
				foreach (KeyValuePair<string, RecordElement> kvp in _elements)
				{
					yield return kvp;
				}
			}
		}

		public void MarkDirty()
		{
			IsDirty = true;
		}

		/// <summary>The record stays dirty only while one of its elements has a pending change.</summary>
		public void ValidateDirty()
		{
			// Cleared first so that a record with no elements, or whose elements are all settled,
			// ends up clean.
			IsDirty = false;
			foreach (KeyValuePair<string, RecordElement> kvp in _elements)
			{
				if (kvp.Value.State != RecordElement.ChangeState.None)
				{
					IsDirty = true;
					return;
				}
			}
		}

		public TableBucket GetBucket(string id)
		{
			TableBucket result;
			// Returns null for an unknown ID without creating anything; GetOrCreateBucket builds
			// on this.
			_buckets.TryGetValue(id, out result);
			return result;
		}

		public TableBucket GetOrCreateBucket(string id)
		{
			TableBucket result = GetBucket(id);
			if (result == null)
			{
				result = new TableBucket(this);
				_buckets[id] = result;
			}
			return result;
		}

		public RecordElement GetElement(string id)
		{
			RecordElement result;
			_elements.TryGetValue(id, out result);
			return result;
		}

		public RecordElement GetOrCreateElement(string id, string bucketID, ISerializeToObjectTable serializer, object meta)
		{
			// For an ID already present the existing element is returned unchanged, so the bucket,
			// serializer and meta passed on a repeat call are ignored.
			RecordElement result = GetElement(id);
			if (result == null)
			{
				result = new RecordElement(this, id, bucketID, serializer, meta);
				_elements[id] = result;
			}
			return result;
		}
	}
}
