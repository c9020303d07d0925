/*
 * Exposes the quest item's name as a tag and registers with Receptacle for this object's lifetime.
 */
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	public class QuestItemAttachment : Element {
		[SerializeField]
		QuestItem _questItem;
		[HideInInspector]
		public string QuestItemTag;

		protected void Awake() {
			if (_questItem != null) {
				QuestItemTag = _questItem.name;
			}
		}

		private void Start() {
			Receptacle.AddRemoveActivatorObject(this, true);
		}

		private void OnDestroy() {
			Receptacle.AddRemoveActivatorObject(this, false);
		}
	}
}
