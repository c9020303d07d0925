namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// One registered object's slot in a record: its serializer, the bucket its table lives in and
	/// whether it has changes that are not yet promoted.
	/// </summary>
	public class RecordElement
	{
		public enum ChangeState
		{
			None,
			NeedsSerialization,
			HasSerialized
		}

		public RecordElement(Record parentRecord, string id, string bucketID, ISerializeToObjectTable serializer, object meta)
		{
			ParentRecord = parentRecord;
			ID = id;
			BucketID = bucketID;
			Serializer = serializer;
			Meta = meta;
		}

		public Record ParentRecord { get; private set; }
		public string ID { get; private set; }
		public string BucketID { get; private set; }
		public ISerializeToObjectTable Serializer { get; private set; }
		public object Meta { get; set; }
		public ChangeState State { get; private set; }

		public bool IsEmpty
		{
			get
			{
				TableBucket bucket = ParentRecord.GetBucket(BucketID);
				ObjectTable table = bucket != null ? bucket.GetExistingTable(ID) : null;
				return table == null || table.IsEmpty;
			}
		}

		ObjectTable Table
		{
			get { return ParentRecord.GetOrCreateBucket(BucketID).GetOrCreateTable(ID); }
		}

		public void SetSerializer(ISerializeToObjectTable serializer)
		{
			Serializer = serializer;
		}

		/// <summary>The object changed; its state is written on the next save or promotion.</summary>
		public void MarkDirty()
		{
			State = ChangeState.NeedsSerialization;
			ParentRecord.MarkDirty();
		}

		public void SerializeToTable()
		{
			if (Serializer == null)
			{
				return;
			}

			Serializer.SerializeToObjectTable(Table.OpenForWriting());
			State = ChangeState.HasSerialized;
			ParentRecord.MarkDirty();
		}

		public void SerializeFromTable()
		{
			if (Serializer == null)
			{
				return;
			}

			Serializer.SerializeToObjectTable(Table.OpenForReading());
		}

		public void ClearChangeState()
		{
			State = ChangeState.None;
		}
	}
}
