using System.Collections.Generic;

namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// An ordered list of primitive values that one record element writes and reads back in the
	/// same order; it lives in a TableBucket.
	/// </summary>
	public class ObjectTable
	{
		/// <summary>
		/// One pass over a table: a writing stream appends values, a reading stream hands them back
		/// in order and leaves a value untouched once the table runs out.
		/// </summary>
		public class AccessStream
		{
			private readonly ObjectTable _table;
			private int _position;

			public AccessStream(ObjectTable table, bool isWriting)
			{
				_table = table;
				IsWriting = isWriting;
			}

			public bool IsWriting { get; private set; }

			public bool HasRoom { get { return _position < _table._objects.Count; } }

			public object ReadOne()
			{
				return HasRoom ? _table._objects[_position++] : null;
			}

			public void WriteOne(object value)
			{
				_table._objects.Add(value);
				_table.MarkDirty();
			}

			public void Serialize<T>(ref T value)
			{
				if (IsWriting)
				{
					WriteOne(value);
					return;
				}

				if (!HasRoom)
				{
					return;
				}

				object read = ReadOne();
				if (read is T typed)
				{
					value = typed;
				}
				else if (read == null && default(T) == null)
				{
					value = default(T);
				}
			}
		}

		private readonly List<object> _objects = new List<object>();

		public ObjectTable(TableBucket parentBucket, ObjectTable toCopy = null)
		{
			ParentBucket = parentBucket;
			if (toCopy != null)
			{
				_objects.AddRange(toCopy._objects);
			}
		}

		public TableBucket ParentBucket { get; private set; }
		public int ObjectCount { get { return _objects.Count; } }
		public bool IsEmpty { get { return _objects.Count == 0; } }

		public void MarkDirty()
		{
			if (ParentBucket != null)
			{
				ParentBucket.MarkDirty();
			}
		}

		public AccessStream OpenForReading()
		{
			return new AccessStream(this, false);
		}

		/// <summary>Empties the table; the returned stream fills it again.</summary>
		public AccessStream OpenForWriting()
		{
			Erase();
			return new AccessStream(this, true);
		}

		public void CopyTable(ObjectTable other)
		{
			if (other == null || other == this)
			{
				return;
			}

			_objects.Clear();
			_objects.AddRange(other._objects);
			MarkDirty();
		}

		public void Erase()
		{
			_objects.Clear();
			MarkDirty();
		}
	}
}
