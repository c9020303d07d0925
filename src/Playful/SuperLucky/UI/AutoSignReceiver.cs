/*
 * Keeps a static registry of enabled sign receivers that senders scan by index, and lets a sender
 * set a sign's text once. Entries are added in OnEnable and removed in OnDisable, so only active
 * receivers are listed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Ui {

    public class AutoSignReceiver : MonoBehaviour 
	{
		private static List<AutoSignReceiver> _receivers = new List<AutoSignReceiver>();	

		private bool _signSetBySender = false;

        public static int GetReceiverCount() {
			return _receivers.Count;
		}

		public static AutoSignReceiver GetReceiver(int index) {
			return _receivers[index];
		}

		private void OnEnable() {
			_receivers.Add(this);
		}

		private void OnDisable() {
			_receivers.Remove(this);
		}

		/// <summary>
		/// Prefers a Localize component in children and sets its term; otherwise it writes the raw
		/// string to a TextMeshPro on this object. Returns false if the text was already set or
		/// neither component exists. A successful set blocks every later call.
		/// </summary>
		public bool SetSignText(string locTerm) {
			if(_signSetBySender == true) {
				DebugPlayful.LogError("Sign text already set on AutoSignReceiver: "+this.gameObject.name);
				return false;
			}
			// Check the type of sign we need to update
			Localize localize = GetComponentInChildren<Localize>();

			if(localize == null) {
				TextMeshPro tmp = GetComponent<TextMeshPro>();
				if(tmp != null) {
					tmp.text = locTerm;
					_signSetBySender = true;
				}
			}
			else {
				// Update term to be localized
				localize.Term = locTerm;
				_signSetBySender = true;
			}

            return _signSetBySender;
		}
	}
}
