/*
 * Tracks ammo counting down from _startingAmmo. A remove trigger takes one unit, a reset trigger
 * restores the starting value, and the text shows the count padded to three digits. When an update
 * leaves the count below 1, the depletion trigger is sent.
 */
using Playful.Unity.Events;
using System;
using UnityEngine;
using TMPro;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.SuperLucky.Gameplay.ScoreKeeping
{
    public class AmmoCounter : Element
    {
        [SerializeField]
        [Tooltip("TextMeshPro object to update")]
        TextMeshPro _ammoText = default;
        [SerializeField]
        [Tooltip("Starting Ammo")]
        int _startingAmmo = 10;
        [SerializeField]
        [Tooltip("When shared trigger is recieved remove one ammo")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _decreaseAmmoOnTrigger = "RemoveAmmo";
        [SerializeField]
        [Tooltip("When shared trigger is recieved reset ammo to default")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _resetAmmoOnTrigger = "Reset Ammo";
        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when ammo has been depleted")]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _onAmmoDepletionSendTrigger = "AmmoDepleted";
        /// <summary>
        /// Current ammo count; RemoveAmmo never takes it below zero.
        /// </summary>
        int _numberOutput;

        void Start()
        {
            if (_ammoText != null)
            {
                _numberOutput = _startingAmmo;
                // The "000" format pads to three digits, so 7 shows as "007", and larger numbers
                // show all of their digits.
                _ammoText.text = String.Format("{0:000}",_numberOutput);
            }
            // Set again outside the text check, so the count starts correctly even when no text
            // object is assigned.
            _numberOutput = _startingAmmo;
            SharedTrigger.Listen(this, RemoveAmmo, _decreaseAmmoOnTrigger);
            SharedTrigger.Listen(this, ResetAmmo, _resetAmmoOnTrigger);
        }

        void UpdateAmmoCount()
        {
            if (_ammoText != null)
            {
                _ammoText.text = String.Format("{0:000}", _numberOutput);
            }
            // Fires when a removal takes the count to 0, and on a reset when _startingAmmo is 0 or
            // less; once the count is 0, removals return early and send nothing.
            if(_numberOutput < 1)
            {
                SharedTrigger.Send(this, _onAmmoDepletionSendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }

        void RemoveAmmo()
        {
            if(_numberOutput > 0)
            {
                _numberOutput--;
                UpdateAmmoCount();
            }
        }

        void ResetAmmo()
        {
            _numberOutput = _startingAmmo;
            UpdateAmmoCount();
        }
    }
}
