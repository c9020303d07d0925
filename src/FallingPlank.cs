/*
 * Drops a plank onto RestAnchor once, when the player triggers it, when it takes damage or when a
 * tail swipe stomps it. The fall is a two-stage chain that splits FallDuration evenly: it eases in
 * to the halfway pose, then bounces into the anchor's position and rotation.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;

public class FallingPlank : Element
{
    public float FallDuration = 2;
    public Transform RestAnchor;
    public Transform TransformToMove;
    private bool _startedFalling;

    #region public
    public void Fall()
    {
        // _startedFalling is never cleared, so every later trigger is ignored, even after the
        // plank has landed.
        if (!_startedFalling)
        {
            _startedFalling = true;

			var chain = new GoTweenChain();
			chain.autoRemoveOnComplete = true;

			// The midpoint is taken from the pose at the moment the fall starts; with FallDuration
			// 2, each leg lasts 1 second.
			var midPos = Vector3.Lerp(TransformToMove.position, RestAnchor.position, 0.5f);
			var midRot = Quaternion.Slerp(TransformToMove.rotation, RestAnchor.rotation, 0.5f);

			chain.append(new GoTween(TransformToMove, FallDuration * 0.5f, new GoTweenConfig()
					.position( midPos )
					.rotation(midRot)
					.setEaseType( GoEaseType.SineIn ))
				);

			chain.append(new GoTween(TransformToMove, FallDuration * 0.5f, new GoTweenConfig()
					.position( RestAnchor.position )
					.rotation(RestAnchor.rotation)
					.setEaseType( GoEaseType.BounceOut ))
				);

			chain.play();
        }
    }
    #endregion

    #region eventhandlers
    void OnPlayerTriggerEvent(PlayerTriggerEvent e)
    {
        Fall();
    }

    void OnPlayerStompEvent(PlayerStompEvent e)
    {
        if (e.IsTailSwipe)
        {
            Fall();
        }
    }

    void OnDamageEvent(DamageInteractionEvent e)
    {
        Fall();
    }
    #endregion

    #region monobehaviour
    void Start()
    {
        Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTriggerEvent);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageEvent);
        Events.RegisterEventHandler<PlayerStompEvent>(OnPlayerStompEvent);
    }
    #endregion
}
