using System.Text;
using UnityEngine;

namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// Marks the root of an object whose parts remember their state: the root names the record in
	/// the active level container, and each registered component is an element of it, named by
	/// its path below the root.
	/// </summary>
	[DisallowMultipleComponent]
	public class RecordRootComponent : MonoBehaviour
	{
		[SerializeField]
		private string _id;
		[SerializeField]
		private string _objectTypeID;

		/// <summary>The record ID; when the scene sets none it is the root's hierarchy path.</summary>
		public string Id
		{
			get
			{
				if (string.IsNullOrEmpty(_id))
				{
					_id = PathBelow(transform, null);
				}
				return _id;
			}
		}

		public string ObjectTypeID { get { return _objectTypeID; } }

		public static RecordRootComponent AddIfMissing(GameObject go)
		{
			RecordRootComponent root = go.GetComponent<RecordRootComponent>();
			if (root == null)
			{
				root = go.AddComponent<RecordRootComponent>();
			}
			return root;
		}

		static RecordRootComponent FindRoot(Component component)
		{
			RecordRootComponent root = component.GetComponentInParent<RecordRootComponent>(true);
			return root != null ? root : AddIfMissing(component.transform.root.gameObject);
		}

		static string PathBelow(Transform transform, Transform root)
		{
			StringBuilder path = new StringBuilder(transform.name);
			for (Transform t = transform.parent; t != null && t != root; t = t.parent)
			{
				path.Insert(0, t.name + "/");
			}
			return path.ToString();
		}

		/// <summary>Element ID of a component: its object's path below the record root and its type.</summary>
		public static string CalculateComponentPath(Component component)
		{
			RecordRootComponent root = FindRoot(component);
			string path = component.transform == root.transform ? string.Empty : PathBelow(component.transform, root.transform) + "/";
			Component[] same = component.GetComponents(component.GetType());
			int index = System.Array.IndexOf(same, component);
			return path + component.GetType().Name + (index > 0 ? "#" + index : string.Empty);
		}

		public RecordElement RegisterElement<T>(T component, RecordPermanence minPermanence = RecordPermanence.Checkpoint, RecordPermanence maxPermanence = RecordPermanence.Level)
			where T : Component, ISerializeToObjectTable
		{
			return RegisterElement(CalculateComponentPath(component), component, minPermanence, maxPermanence);
		}

		/// <summary>Null while no level container is active or no record manager exists.</summary>
		public RecordElement RegisterElement(string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
		{
			SuperLuckyRecordManager manager = SuperLuckyRecordManager.Instance;
			SuperLuckyRecordManager.ElementRegister register = manager != null ? manager.CreateLevelElementRegister(Id) : null;
			return register != null ? register.RegisterElement(id, serializer, minPermanence, maxPermanence) : null;
		}

		public static RecordElement RegisterAttachedElement<T>(T component, RecordPermanence minPermanence = RecordPermanence.Checkpoint, RecordPermanence maxPermanence = RecordPermanence.Level)
			where T : Component, ISerializeToObjectTable
		{
			return FindRoot(component).RegisterElement(component, minPermanence, maxPermanence);
		}

		public static RecordElement RegisterAttachedElement<T>(string id, T component, RecordPermanence minPermanence = RecordPermanence.Checkpoint, RecordPermanence maxPermanence = RecordPermanence.Level)
			where T : Component, ISerializeToObjectTable
		{
			return FindRoot(component).RegisterElement(id, component, minPermanence, maxPermanence);
		}
	}
}
