/*
 * Ties an NPC's vulnerability to a GhostLightReceiver on the same object. Update compares the
 * receiver's visibility with the last state it handled and reacts only on a change. Fading or
 * Invisible makes the NPC invulnerable and clears its stun. Visible removes invulnerability, calls
 * StunFor(1f), then sets StunRemaining to infinity, so the NPC stays stunned until visibility
 * changes again.
 */
using UnityEngine;
using SuperLucky.Gameplay.Platforms;

[RequireComponent (typeof (GhostLightReceiver))]
public class NpcStunOnGhostLight : NPCModifier {

    private GhostLightReceiver _myReceiver;
    private GhostLightReceiver.Visibility _myVisibility;

    void Start () {
       _myReceiver = GetComponent<GhostLightReceiver>();
       // Starts from a state other than the current one so the first Update applies it.
       _myVisibility = _myReceiver.CurrentVisibility == GhostLightReceiver.Visibility.Visible
           ? GhostLightReceiver.Visibility.Invisible
           : GhostLightReceiver.Visibility.Visible;
    }

    void Update () {
        // The stored state is written only after a case has run, so each state is applied once for
        // each time it is entered.
        if(_myVisibility != _myReceiver.CurrentVisibility)
        {
            switch(_myReceiver.CurrentVisibility)
            {
                case GhostLightReceiver.Visibility.Fading:
                    NPC.Health.Invulnerable = true;
                    NPC.StunRemaining = 0f;
                break;
                case GhostLightReceiver.Visibility.Invisible:
                    NPC.Health.Invulnerable = true;
                    NPC.StunRemaining = 0f;
                break;
                case GhostLightReceiver.Visibility.Visible:
                    NPC.Health.Invulnerable = false;
                    NPC.StunFor(1f);
                    NPC.StunRemaining = float.PositiveInfinity;
                break;
            }
            _myVisibility = _myReceiver.CurrentVisibility;
        }
    }
}
