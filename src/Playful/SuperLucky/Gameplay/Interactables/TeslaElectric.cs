/*
 * Lets conducting objects pass an energized state to one another through trigger contacts. Each
 * instance records, in _linkedTeslas, the other instances its trigger touches. An energized
 * instance re-energizes all of those links every frame, and turns itself off once a depth-first
 * search over the links finds no instance flagged as a power source. A power source starts the
 * flow when a pickup-used event arrives, and a receptacle reaching its activated state energizes
 * an instance directly. Each on/off change can fire a named shared signal, toggle an object and
 * redraw a line through the linked anchors.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Pickups;
using static Playful.SuperLucky.QuestSystem.Receptacle;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class TeslaElectric : Element
    {
        [SerializeField, Tooltip("Is this a source of power to provide to conductors?")]
        bool _powerSource;

        [SerializeField, Tooltip("Activates this game object when energized")]
        GameObject _activateWhileEnergized;

        [SerializeField, Tooltip("Anchor point for sparks and other VFX")]
        Transform _sparkAnchorTransform;

        [SerializeField, Tooltip("On/off signal fired when energized state changes")]
        string _outputSignalName;

        /// <summary>
        /// Current on/off state; it is changed only through SetEnergized, so the output signal
        /// fires on each transition.
        /// </summary>
        bool _energized;
        LineRenderer _lineRenderer;
        /// <summary>
        /// Teslas whose colliders are inside this object's trigger. Links are one-way, since each
        /// instance builds its own list from its own trigger events.
        /// </summary>
        readonly List<TeslaElectric> _linkedTeslas = new List<TeslaElectric>();

        /// <summary>
        /// Falls back to this object's position when no anchor is assigned; the drawn link line
        /// uses these points as its vertices.
        /// </summary>
        Vector3 AnchorPosition
        {
            get
            {
                return _sparkAnchorTransform == null
                    ? transform.position
                    : _sparkAnchorTransform.position;
            }
        }

        void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            Events.RegisterEventHandler<PickupController.UsedEvent>(OnUse);
            Events.RegisterEventHandler<ReceptacleStateChangeEvent>(OnReceptacleChanged);
        }

        void Update()
        {
            // An energized tesla with no chain of links leading to a power source turns itself
            // off; this is the only place that sets the state back to off.
            if (_energized && !HasLinkedPowerSource(this))
            {
                // we are no longer energized
                SetEnergized(false);
            }

            if (_activateWhileEnergized != null)
            {
                _activateWhileEnergized.SetActive(_energized);
            }

            // Destroyed linked objects compare equal to null in Unity, so they are purged before
            // the line is drawn and links are energized.
            _linkedTeslas.RemoveAll(x => x == null);

            if (_lineRenderer != null)
            {
                // Builds one polyline that starts at this anchor and visits each linked anchor in
                // list order. With no links the list stays empty and the renderer is given zero
                // vertices.
                List<Vector3> points = new List<Vector3>();
                if (_linkedTeslas.Count > 0)
                {
                    points.Add(AnchorPosition);
                    for (int i = 0; i < _linkedTeslas.Count; ++i)
                    {
                        points.Add(_linkedTeslas[i].AnchorPosition);
                    }
                }
                _lineRenderer.SetVertexCount(points.Count);
                _lineRenderer.SetPositions(points.ToArray());
            }

            if (_energized)
            {
                // we are energized so power any linked teslas
                EnergizeLinkedTeslas();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            TeslaElectric tesla = other.gameObject.FindComponentUpwards<TeslaElectric>();
            // The Contains check keeps a tesla listed only once even if trigger entry is reported
            // again.
            if (tesla != null && !_linkedTeslas.Contains(tesla))
            {
                _linkedTeslas.Add(tesla);
            }
        }

        void OnTriggerExit(Collider other)
        {
            TeslaElectric tesla = other.gameObject.FindComponentUpwards<TeslaElectric>();
            if (tesla != null)
            {
                _linkedTeslas.Remove(tesla);
            }
        }

        void OnUse(PickupController.UsedEvent e)
        {
            // Only power sources react to the use event; they energize their links but do not set
            // their own _energized flag.
            if (!_powerSource)
                return;
            EnergizeLinkedTeslas();
        }

        void OnReceptacleChanged(ReceptacleStateChangeEvent e)
        {
            if (e.NewState == State.Activated)
            {
                SetEnergized(true);
            }
        }

        void EnergizeLinkedTeslas()
        {
            for (int i = 0; i < _linkedTeslas.Count; ++i)
            {
                _linkedTeslas[i].SetEnergized(true);
            }
        }

        void SetEnergized(bool state)
        {
            // Repeated calls with the same state are ignored, so the signal is sent once per
            // transition: 1 when turning on, 0 when turning off.
            if (state == _energized)
                return;

            if (!string.IsNullOrEmpty(_outputSignalName))
                SharedTrigger.SendSignal(_outputSignalName, state ? 1 : 0, gameObject);

            _energized = state;
        }

        /// <summary>
        /// Depth-first search from tesla through each _linkedTeslas list; skip holds visited
        /// instances so that cycles end. Example: A links B, B links A and C, and C is a power
        /// source. A adds itself and visits B, B skips A and visits C, and C returns true.
        /// </summary>
        bool HasLinkedPowerSource(TeslaElectric tesla, HashSet<TeslaElectric> skip = null)
        {
            if (skip == null)
            {
                skip = new HashSet<TeslaElectric>();
            }

            skip.Add(tesla);

            // Search for tesla with power
            if (tesla._powerSource)
            {
                // we found power
                return true;
            }
            else
            {
                for (int i = 0; i < tesla._linkedTeslas.Count; ++i)
                {
                    if (skip.Contains(tesla._linkedTeslas[i]))
                    {
                        continue;
                    }

                    if (HasLinkedPowerSource(tesla._linkedTeslas[i], skip))
                    {
                        // we found power in our links
                        return true;
                    }
                }
            }

            // no power found
            return false;
        }
    }
}
