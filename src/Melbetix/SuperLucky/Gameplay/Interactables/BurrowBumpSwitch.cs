/*
 * When a collider tagged Player enters this trigger, sends the configured shared trigger with this
 * game object attached. The gizmo draws that outgoing link in the editor.
 */
namespace Playful.SuperLucky.Gameplay.Interactables {
	using Player;
	using SuperLucky.EditorHelpers;
	using UnityEngine;
	using Unity.Events;

	public class BurrowBumpSwitch : MonoBehaviour {

		#region FIELDS
		[SerializeField]
		[SharedTrigger(VisualLinkType.Trigger, true)]
		[Tooltip("This is the trigger that is sent when the switch is burrowed under")]
		private string _triggerToSend;
		#endregion

		#region ENGINE
		void Start () {
		}
	
		void Update () {
	
		}

		private void OnTriggerEnter(Collider other) {
			// Ordinal comparison means the tag must match "Player" exactly, including case.
			if(string.CompareOrdinal(other.tag, "Player") == 0) {
				SharedTrigger.Send(this, _triggerToSend, this.gameObject);
			}
		}

		private void OnDrawGizmos() {
			VisualLinkManager.DrawOutputTrigger(_triggerToSend, this);
		}
		#endregion
	}
}
