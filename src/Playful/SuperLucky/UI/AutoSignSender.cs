/*
 * Finds the nearest enabled AutoSignReceiver within a squared-distance limit and hands it a
 * localization term, logging an error if the receiver refuses it.
 */
using UnityEngine;
using Playful.Unity.Debug;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Utility class to find a sign within a certain distance
    /// </summary>
    public class AutoSignSender : MonoBehaviour 
	{
		/// <summary>
		/// Compared against squared distances, so the default of 100 means a radius of 10 units.
		/// </summary>
		[SerializeField]
		private float _maxSignDistanceSqr = 100.0f;

		public void TrySendAutoText(string locTerm) {
			AutoSignReceiver autoSign = GetClosestAutoSignReceiver();
			if(autoSign != null) {
				if(autoSign.SetSignText(locTerm) == false) {
					DebugPlayful.LogError("Unable to set text for AutoSignSender: "+this.gameObject.name);
				}
			}
			
		}

		/// <summary>
		/// Scans the static receiver list and keeps a receiver only if it is closer than the best
		/// so far and within the limit. Returns null when none qualifies, and TrySendAutoText then
		/// does nothing.
		/// </summary>
		public AutoSignReceiver GetClosestAutoSignReceiver() {
			float closestDistance = float.MaxValue;
			AutoSignReceiver closestSign = null;
			for(int i = 0; i < AutoSignReceiver.GetReceiverCount(); i ++) {
				AutoSignReceiver receiver = AutoSignReceiver.GetReceiver(i);
				float distance = Vector3.SqrMagnitude(this.transform.position - receiver.transform.position);
				if(distance < closestDistance) {
					if(distance <= _maxSignDistanceSqr) {
						closestDistance = distance;
						closestSign = receiver;
					}
				}
			}

			return closestSign;
		}
	}
}
